/*
 * Manages a purchase cart: adding items raises their in-memory stock, and removing a line view
 * lowers it again. Save stores the purchase and keeps it open. Submit stores it and, when
 * SubmitAsPaid is set, opens a modal supplier-payment window before clearing the control. After a
 * successful store, each line's unit cost is written to its item and persisted through the
 * inventory or service repository. TransactionCopy holds a deep copy of the last stored state and
 * is the baseline when an existing purchase is altered.
 */
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.Controls
{
    public class PurchaseControl : CartControl
    {
        public SupplierView SupplierView { get; set; }
        public PurchaseControl(SupplierView supplierView, Purchase purchase) : base(purchase)
        {
            SupplierView = supplierView;
            TableLayoutPanel1.Controls.Add(SupplierView, 0, 0);
            SubmitButton.Click += Submit_Transaction;
            ClearButton.Click += ClearButton_Click;
            SaveButton.Click += SaveButton_Click;
        }

        /// <summary>
        /// Alters the purchase against TransactionCopy when EditMode is set and a snapshot exists;
        /// otherwise adds it. A successful add sets EditMode and the snapshot, so the next save or
        /// submit alters. Only the add path catches exceptions, and an exception from UpdateItem
        /// there also skips the snapshot and EditMode.
        /// </summary>
        private async void SaveButton_Click(object? sender, EventArgs e)
        {
            if (Transaction is Purchase purchase)
            {
                purchase.Supplier = SupplierView.Supplier;
                if (EditMode && TransactionCopy != null)
                {
                    var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, purchase);
                    if (response.Status)
                    {
                        foreach (var cartItem in Transaction.CartItems)
                        {
                            // The cost entered on the cart line becomes the item's unit cost, with
                            // one repository update per line.
                            cartItem.Item.UnitCost = cartItem.UnitCost;
                            await UpdateItem(cartItem.Item);
                        }
                        // The stored state is the baseline of the next alteration.
                        TransactionCopy = purchase.DeepCopy();
                    }
                    else
                    {
                        MessageBox.Show(response.Response, "Galrirex Says:");
                        return;
                    }
                }
                else
                {
                    try
                    {
                        var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, purchase);
                        if (response.Status)
                        {
                            foreach (var cartItem in Transaction.CartItems)
                            {
                                cartItem.Item.UnitCost = cartItem.UnitCost;
                                await UpdateItem(cartItem.Item);
                            }
                        }
                        else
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
                    TransactionCopy = purchase.DeepCopy();
                    EditMode = true;
                }
            }            

        }

        private void ClearButton_Click(object? sender, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Reverses AddCartItem by removing the line and taking its whole quantity off the item's
        /// QuantityOnHand. Example: a line built from adds of 2 and 3 units raised stock by 5, so
        /// removing its view lowers it by 5. The subtraction runs whether or not a matching line
        /// was found. The null check only catches a null control; a control of another type still
        /// fails the cast.
        /// </summary>
        public override void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
        {
            PurchaseItemView itemView = (PurchaseItemView)e.Control;
            if (itemView == null)
                return;

            var selected = Transaction.CartItems.Cast<CartItem>().Where(z => z.Equals(itemView.CartItem)).FirstOrDefault();
            if (selected != null)
            {
                Transaction.CartItems.Remove(selected);
            }
            itemView.CartItem.Item.QuantityOnHand -= itemView.CartItem.Quantity;
        }
        /// <summary>
        /// Shows a payment window for the stored purchase and blocks until it closes. The form
        /// closes itself as soon as any control is removed from it. Reset and the saved
        /// notification run after ShowDialog returns, however the window was closed.
        /// </summary>
        private void GoToPayment(Purchase purchase)
        {
            var suppPayment = new NewSupplierPaymentControl(purchase);
            suppPayment.Location = new Point(0, 0);
            Form supplierPaymentForm = new Form();
            // The form is sized to the payment control plus 25 pixels of height.
            supplierPaymentForm.Height = suppPayment.Height + 25;
            supplierPaymentForm.Width = suppPayment.Width;
            supplierPaymentForm.Text = "New Payment";
            supplierPaymentForm.ControlRemoved += (sender, eventArgs) =>
            {
                supplierPaymentForm.Close();
            };
            supplierPaymentForm.Controls.Add(suppPayment);
            supplierPaymentForm.ShowDialog();
            Reset();
            NotifyTransactionSaved();
        }
        /// <summary>
        /// Returns true in both branches. A line with the same item type and ID absorbs the new
        /// quantity; otherwise a new line is created with a cash discount of 0 and its view is
        /// added before it joins the cart. Either way QuantityOnHand rises by the added quantity
        /// and the quantity box returns to 1. Example: adding 3 to a line of 2 makes it 5 and
        /// raises stock by 3.
        /// </summary>
        protected override bool AddCartItem(ISaleable item, decimal quantity)
        {
            lastItemAdded = item;
            var existingItem = Transaction.CartItems.Cast<CartItem>()
                                        .Where(y => y.Item.GetType() == item.GetType() &&
                                            y.Item.ID == item.ID).FirstOrDefault();

            if (existingItem != null)
            {
                existingItem.Quantity += quantity;
                item.QuantityOnHand += quantity;
                Quantity = 1;
                return true;
            }
            else
            {
                CartItem cart = new CartItem(item, quantity, DiscountType.CashAmount, 0);

                AddItemView(cart);

                Transaction.CartItems.Add(cart);

                item.QuantityOnHand += quantity;
                Quantity = 1;
                return true;
            }
        }
        /// <summary>
        /// With SubmitAsPaid, a successful alter or add leads to GoToPayment, which resets the
        /// control and notifies. Without it, the reset and notification happen here. A failed
        /// response shows the message and leaves the cart untouched. The paid path adds the live
        /// purchase, while the unpaid path adds a deep copy.
        /// </summary>
        async private void Submit_Transaction(object? sender, EventArgs e)
        {
            if (Transaction is Purchase purchase)
            {
                purchase.Supplier = SupplierView.Supplier;
                if (SubmitAsPaid)
                {
                    if (EditMode && TransactionCopy != null)
                    {
                        var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, purchase);
                        if (response.Status)
                        {
                            foreach (var cartItem in Transaction.CartItems)
                            {
                                cartItem.Item.UnitCost = cartItem.UnitCost;
                                await UpdateItem(cartItem.Item);
                            }
                            // GoToPayment receives the live purchase object, not a copy.
                            GoToPayment(purchase);
                        }
                        else
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }
                    }
                    else
                    {
                        var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, purchase);
                        if (response.Status)
                        {
                            foreach (var cartItem in Transaction.CartItems)
                            {
                                cartItem.Item.UnitCost = cartItem.UnitCost;
                                await UpdateItem(cartItem.Item);
                            }
                            GoToPayment(purchase);
                        }
                        else
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }

                    }
                }
                else
                {
                    if (EditMode && TransactionCopy != null)
                    {
                        var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, purchase);
                        if (response.Status)
                        {

                            foreach (var cartItem in Transaction.CartItems)
                            {
                                cartItem.Item.UnitCost = cartItem.UnitCost;
                                await UpdateItem(cartItem.Item);
                            }

                            Reset();
                            NotifyTransactionSaved();
                        }
                        else
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }
                    }
                    else
                    {
                        // A deep copy is stored, separate from the live purchase that Reset
                        // replaces right after.
                        var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, purchase.DeepCopy());
                        if (response.Status)
                        {
                            foreach (var cartItem in Transaction.CartItems)
                            {
                                cartItem.Item.UnitCost = cartItem.UnitCost;
                                await UpdateItem(cartItem.Item);
                            }

                            Reset();
                            NotifyTransactionSaved();
                        }
                        else
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                        }

                    }
                }
            }            
        }

        /// <summary>
        /// Persists an item through the repository that matches its runtime type, creating a new
        /// repository instance on each call. Any ISaleable other than Inventory or Service throws
        /// NotSupportedException, which stops the caller's update loop part-way.
        /// </summary>
        private async Task UpdateItem(ISaleable item)
        {
            if (item is Inventory inventory)
            {
                await new InventorySqlRepository().UpdateAsync(inventory);
            }
            else if (item is Service service)
            {
                await new ServiceSqlRepository().UpdateAsync(service);
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Starts a blank Purchase for the reset supplier, the current user and the location, and
        /// zeroes the buttons. The handlers are attached again because the cart and its events
        /// belong to the new object.
        /// </summary>
        private void Reset()
        {
            SupplierView.Reset_Selection();
            Transaction = new Purchase(SupplierView.Supplier,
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
        /// The supplier list and inventory are refreshed before LoadDataAsync rebuilds Items.
        /// Unlike the order control, no suggestions are loaded.
        /// </summary>
        public override async Task RefreshData()
        {
            await SupplierView.ReloadData();
            await InventorySqlRepository.RefreshAsync();
            await LoadDataAsync();
        }
        protected override void AddItemView(CartItem ct)
        {
            // Each cart line gets a view 3 pixels narrower than the panel.
            PurchaseItemView v = new PurchaseItemView(ct);
            v.Width = Panel1.Width - 3;
            Panel1.Controls.Add(v);
        }
    }
}
