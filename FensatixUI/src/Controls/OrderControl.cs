/*
 * Manages a purchase-order cart. A supplier picker sits in the top-left layout cell, a panel holds
 * the cart line views, and the catalogue combines inventory and service items. Save stores the
 * order and keeps it open for more edits, while Submit stores it and then starts a new, empty
 * order. When an existing order is altered, TransactionCopy (a deep copy of the last stored state)
 * is passed along with the edited order. LoadDataAsync refills Items and PopulateViewsAsync then
 * matches the item views to them.
 */
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.Controls
{
    public class OrderControl : CartControl
    {
        /// <summary>
        /// The supplier picker. Its current Supplier is copied onto the order on every save or
        /// submit, and Reset clears its selection.
        /// </summary>
        public SupplierView SupplierView { get; set; }
        public OrderControl(SupplierView supplierView, PurchaseOrder purchaseOrder) : base(purchaseOrder)
        {
            SupplierView = supplierView;
            TableLayoutPanel1.Controls.Add(SupplierView, 0, 0);
            SubmitButton.Click += Submit_Transaction;
            ClearButton.Click += ClearButton_Click;
            SaveButton.Click += SaveButton_Click;
        }
        /// <summary>
        /// Alters the order against the stored snapshot when it has a positive ID and a snapshot
        /// exists; otherwise adds it as new. After a successful add, EditMode is set, so a later
        /// Submit alters the order instead of adding it again. On any failure a message is shown
        /// and the method returns before the snapshot is replaced.
        /// </summary>
        private async void SaveButton_Click(object? sender, EventArgs e)

        {
            if (Transaction is PurchaseOrder order)
            {
                // The supplier is read at save time, so a selection changed after items were added
                // still reaches the stored order.
                order.Supplier = SupplierView.Supplier;
                if (order.ID > 0 && TransactionCopy != null)
                {
                    try
                    {
                        var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, order);
                        if (!response.Status)
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                    // The stored state is the baseline of the next alteration.
                    TransactionCopy = order.DeepCopy();
                }
                else
                {
                    try
                    {
                        // The live order is passed here, whereas Submit passes a deep copy.
                        var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, order);
                        if (!response.Status)
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                    // This runs only after a successful add. A failed add leaves the control out
                    // of edit mode, so the next save tries to add again.
                    TransactionCopy = order.DeepCopy();
                    EditMode = true;
                }
            }

        }

        private void ClearButton_Click(object? sender, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Save decides between alter and add by ID, but this method decides by EditMode. Any
        /// failure returns before Reset, so the cart stays as it was for correction.
        /// </summary>
        private async void Submit_Transaction(object? sender, EventArgs e)
        {
            if (Transaction is PurchaseOrder order)
            {
                order.Supplier = SupplierView.Supplier;
                if (EditMode && TransactionCopy != null)
                {
                    try
                    {
                        var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, order);
                        if (!response.Status)
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Galrirex Says:");
                        return;
                    }
                }
                else
                {
                    try
                    {
                        var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, order.DeepCopy());
                        if (!response.Status)
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Galrirex Says:");
                        return;
                    }

                }
                Reset();
                NotifyTransactionSaved();
            }
        }
        /// <summary>
        /// Creates a blank order for the reset supplier, the current user and the location, and
        /// zeroes the total and count buttons. The handlers are attached again because the new
        /// PurchaseOrder is a different object from the one they were subscribed to.
        /// </summary>
        private void Reset()
        {
            SupplierView.Reset_Selection();
            Transaction = new PurchaseOrder(SupplierView.Supplier,
                                        ActivitySession.CurrentSession.HostUser.ID,
                                        ActivitySession.CurrentSession.Location);

            Panel1.Controls.Clear();
            SubmitButton.Text = 0.ToString("N2");
            ItemsCountButton.Text = 0.ToString();
            EditMode = false;
            Transaction.PropertyChanged += Transaction_PropertyChanged;
            Transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
        }
        /// <summary>
        /// The supplier list and inventory repository are refreshed before LoadDataAsync rebuilds
        /// Items, and suggestions are loaded last.
        /// </summary>
        public override async Task RefreshData()
        {
            await SupplierView.ReloadData();
            await InventorySqlRepository.RefreshAsync();
            await LoadDataAsync();
            await LoadSuggestions();
        }
        protected override void AddItemView(CartItem ct)
        {
            PurchaseItemView v = new PurchaseItemView(ct);
            v.Width = Panel1.Width - 3;
            Panel1.Controls.Add(v);
        }

        public override async Task LoadDataAsync()
        {
            // Items is rebuilt from scratch: active inventory first, then every service.
            Items.Clear();
            Items.AddRange(InventoryCache.ActiveInventory);
            Items.AddRange(ServiceSqlRepository.All);
            await PopulateViewsAsync();
        }
        /// <summary>
        /// Reconciles the existing item views with the refreshed Items by comparing counts. If
        /// there are more items, the existing views are rebound and new views are created for the
        /// extra items. If there are fewer, views whose item has left Items are dropped and the
        /// rest are rebound. All of this is synchronous.
        /// </summary>
        protected override Task PopulateViewsAsync()
        {

            // With equal counts, each view is rebound to the fresh item of the same kind and ID.
            // First throws if that item is gone.
            if (allItemControls.Count == Items.Count)
            {
                foreach (var itemView in allItemControls)
                {
                    var item = Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
                    itemView.SetItem(item);
                    itemView.SetActualQuantity(item.QuantityOnHand);
                }
                return Task.CompletedTask;
            }
            else if (Items.Count > allItemControls.Count)
            {
                // Snapshot of the items bound before rebinding. The membership test below uses
                // Contains against these objects, not a type-and-ID match. Example: with 3 views
                // and 5 items, the 3 views are rebound and every item not contained in this list
                // gets a new view.
                var allItemsWithControls = allItemControls.Select(x => x.Item).ToList();
                var itemsNotInControls = Items.Where(x => !allItemsWithControls.Contains(x));

                foreach (var itemView in allItemControls)
                {
                    var item = Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
                    itemView.SetItem(item);
                    itemView.SetActualQuantity(item.QuantityOnHand);
                }

                foreach (var ct in itemsNotInControls)
                {
                    var itemView = new SmallItemView(ct, true);
                    itemView.AddToCart += (sender, e) =>
                    {
                        // Commits the typed quantity and pushes the first binding to its source,
                        // so Quantity holds the entered value before ct (the item this view was
                        // created with) is added.
                        QuantityNumericUpDown.CommitEdit();
                        if (DataBindings.Count > 0)
                            DataBindings[0]?.WriteValue();
                        AddCartItem(ct, Quantity);
                    };
                    itemView.KeyDown += RaiseShortcuts;
                    allItemControls.Add(itemView);
                }
                return Task.CompletedTask;
            }
            // Views whose item is not contained in Items are removed first. A remaining view with
            // no type-and-ID match still makes First throw.
            var itemControls = allItemControls.Where(x => !Items.Contains(x.Item)).ToList();
            foreach (var ctrl in itemControls)
            {
                allItemControls.Remove(ctrl);
            }

            foreach (var itemView in allItemControls)
            {
                var item = Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
                itemView.SetItem(item);
                itemView.SetActualQuantity(item.QuantityOnHand);
            }
            return Task.CompletedTask;
        }
        public override void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
        {
            // The direct cast throws for any removed control that is not a PurchaseItemView. Only
            // the cart line equal to the view's own CartItem is removed.
            PurchaseItemView itemView = (PurchaseItemView)e.Control;
            var selected = Transaction.CartItems.Cast<CartItem>().Where(z => z.Equals(itemView.CartItem)).FirstOrDefault();
            if (selected != null)
            {
                Transaction.CartItems.Remove(selected);
            }
        }
    }
}
