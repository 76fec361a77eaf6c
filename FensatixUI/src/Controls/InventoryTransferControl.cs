/*
 * Builds a cart screen for moving stock between two business locations. LocationsControl supplies
 * the source and destination, and they are copied onto the InventoryTransfer just before each save
 * or submit. Save either passes a new transfer to AddTransactionAsync or alters a stored one
 * against a deep-copied baseline, and after a first add it switches to edit mode. Submit does the
 * same and then resets the screen and notifies listeners. AddCartItem checks stock and deducts it
 * from the catalogue item, and Panel1_ControlRemoved gives it back. LoadDataAsync fills Items from
 * active inventory and services, and PopulateViewsAsync brings the item tiles in line with Items.
 */
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.Controls;

public class InventoryTransferControl : CartControl
{
    /// <summary>
    /// The panel the source and destination are read from; Reset clears its selection and
    /// RefreshData reloads its lists.
    /// </summary>
    public LocationsControl LocationsControl { get; set; }

    /// <summary>
    /// The cart this screen is; LoadDataAsync and PopulateViewsAsync reach Items through it. The
    /// base cannot hold it, as no member may share its class's name.
    /// </summary>
    private CartControl CartControl => this;

    /// <summary>
    /// Puts the locations panel in the first cell of TableLayoutPanel1 and wires the three buttons,
    /// whose handlers all read LocationsControl.
    /// </summary>
    public InventoryTransferControl(LocationsControl locationsControl, InventoryTransfer inventoryTransfer)
        : base(inventoryTransfer)
    {
        this.LocationsControl = locationsControl;

        this.TableLayoutPanel1.Controls.Add(this.LocationsControl, 0, 0);


        SubmitButton.Click += Submit_Transaction;
        ClearButton.Click += ClearButton_Click;
        SaveButton.Click += SaveButton_Click;
    }

    /// <summary>
    /// Save keeps the screen open. A transfer with a positive ID and a baseline copy is altered,
    /// and anything else goes through AddTransactionAsync. On a failed status or an exception the
    /// message is shown and the method returns, so neither the baseline nor EditMode changes.
    /// </summary>
    private async void SaveButton_Click(object? sender, EventArgs e)
    {
        if (this.Transaction is InventoryTransfer transfer)
        {
            // Locations are not bound to the transfer, so a combo change made after the last save
            // reaches it only here.
            transfer.FromLocation = LocationsControl.SourceLocation;
            transfer.ToLocation = LocationsControl.DestinationLocation;

            // Save tests the stored ID while Submit tests EditMode; both need TransactionCopy, as
            // the alteration is passed that state next to the new one.
            if (transfer.ID > 0 && this.TransactionCopy != null)
            {
                try
                {
                    var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, this.TransactionCopy, transfer);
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
                TransactionCopy = transfer.DeepCopy();
            }
            else
            {
                try
                {
                    var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, transfer);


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

                // After a first add the copy becomes the baseline and EditMode is set, so a later
                // Submit alters this transfer instead of adding it again.
                this.TransactionCopy = transfer.DeepCopy();
                this.EditMode = true;
            }
        }
    }

    private void ClearButton_Click(object? sender, EventArgs e)
    {
        this.Reset();
    }

    /// <summary>
    /// Submit chooses between alter and add by EditMode. Only on success does it clear the screen
    /// and call NotifyTransactionSaved, and any failure returns early with the cart left as it was.
    /// </summary>
    private async void Submit_Transaction(object? sender, EventArgs e)
    {
        if (this.Transaction is InventoryTransfer transfer)
        {
            transfer.FromLocation = LocationsControl.SourceLocation;
            transfer.ToLocation = LocationsControl.DestinationLocation;

            if (this.EditMode && this.TransactionCopy != null)
            {
                try
                {
                    var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, this.TransactionCopy, transfer);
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
                    FensatixResponse response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, transfer);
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

            // Reset runs before the notification, so listeners already see a fresh, empty
            // transfer.
            this.Reset();
            this.NotifyTransactionSaved();
        }
    }

    /// <summary>
    /// Replaces the transaction with a new object instead of emptying the old one. The selection is
    /// cleared first, so the locations handed to the new transfer are whatever remains after that
    /// clearing.
    /// </summary>
    private void Reset()
    {
        this.LocationsControl.Reset_Selection();
        this.Transaction = new InventoryTransfer(LocationsControl.SourceLocation, LocationsControl.DestinationLocation, ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location);
        this.Panel1.Controls.Clear();
        this.SubmitButton.Text = 0.ToString("N2");
        this.ItemsCountButton.Text = 0.ToString();
        this.EditMode = false;

        // Handlers are attached to the new instance; its property and cart-line changes reach this
        // screen only through these subscriptions.
        this.Transaction.PropertyChanged += this.Transaction_PropertyChanged;
        this.Transaction.CartItems.CollectionChanged += this.CartItems_CollectionChanged;
    }

    /// <summary>
    /// Locations are reloaded first, which also clears their selection. The inventory repository is
    /// refreshed before LoadDataAsync so the tiles are rebuilt from current data.
    /// </summary>
    public override async Task RefreshData()
    {
        await LocationsControl.ReloadData();
        await InventorySqlRepository.RefreshAsync();
        await LoadDataAsync();
        await LoadSuggestions();
    }

    /// <summary>
    /// Unless negative inventory is allowed, an item with nothing on hand or less than the quantity
    /// is refused. For example, with 5 on hand a quantity of 7 is refused, while 3 is accepted and
    /// leaves 2. Quantity is set back to 1 after every accepted add.
    /// </summary>
    protected override bool AddCartItem(ISaleable item, decimal quantity)
    {
        if (!FensatixSettings.Default.AllowNegativeInventory)
        {
            if (item.QuantityOnHand <= decimal.Zero)
            {
                MessageBox.Show("Item is Out of Stock!", "Galrirex Says:");
                return false;
            }

            if (item.QuantityOnHand < quantity)
            {
                MessageBox.Show("Cannot transfer more than you have!", "Galrirex Says:");
                return false;
            }
        }

        lastItemAdded = item;
        // A line matches on both type and ID, so an inventory item and a service that share an ID
        // stay on separate lines; a match just has its quantity increased.
        CartItem? ct = this.Transaction.CartItems.Cast<CartItem>().Where(x => x.Item.GetType() == item.GetType() && x.Item.ID == item.ID).FirstOrDefault();

        if (ct != null)
        {
            ct.Quantity += quantity;
            item.QuantityOnHand -= quantity;
            this.Quantity = decimal.One;
            return true;
        }

        // A new line carries a zero percentage discount and gets its view before it joins the
        // transfer's lines.
        ct = new CartItem(item, quantity, DiscountType.Percentage, decimal.Zero);
        this.AddItemView(ct);
        this.Transaction.CartItems.Add(ct);
        item.QuantityOnHand -= quantity;
        this.Quantity = decimal.One;
        return true;
    }

    /// <summary>
    /// Items is rebuilt from scratch, first with active inventory and then with services, before
    /// the tiles are brought in line with it.
    /// </summary>
    public override async Task LoadDataAsync()
    {
        this.CartControl.Items.Clear();

        this.CartControl.Items.AddRange(InventoryCache.ActiveInventory);
        this.CartControl.Items.AddRange(ServiceSqlRepository.All);

        await this.PopulateViewsAsync();
    }

    /// <summary>
    /// Equal counts refresh existing views, more items add views, and fewer items remove views.
    /// Views are matched to items by kind and ID.
    /// </summary>
    protected override Task PopulateViewsAsync()
    {
        if (this.allItemControls.Count == this.CartControl.Items.Count)
        {
            foreach (var itemView in this.allItemControls)
            {
                var nextItem = this.CartControl.Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
                itemView.SetItem(nextItem);
                itemView.SetActualQuantity(nextItem.QuantityOnHand);
            }

            return Task.CompletedTask;
        }

        if (this.CartControl.Items.Count > this.allItemControls.Count)
        {
            // The tiles' current items are captured into a list here, before the loop below gives
            // the tiles new items. The Where after it is evaluated lazily when the last loop
            // enumerates it.
            List<ISaleable> allItemsWithControls = this.allItemControls.Select(x => x.Item).ToList();

            var nonExistingItemControls = this.CartControl.Items.Where(x => !allItemsWithControls.Contains(x));

            foreach (var itemView in this.allItemControls)
            {
                var nextItem = this.CartControl.Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
                itemView.SetItem(nextItem);
                itemView.SetActualQuantity(nextItem.QuantityOnHand);
            }

            foreach (var ct in nonExistingItemControls)
            {
                // The AddToCart handler commits the quantity box and writes the first data
                // binding, so Quantity holds the typed value before the item is added.
                SmallItemView itemView = new SmallItemView(ct, true);
                itemView.AddToCart += (sender, e) =>
                {
                    QuantityNumericUpDown.CommitEdit();
                    if (this.DataBindings.Count > 0)
                    {
                        this.DataBindings[0]?.WriteValue();
                    }
                    // A reload gives the tile a fresh item, so the tile's current item is added.
                    this.AddCartItem(itemView.Item, Quantity);
                };
                // New tiles forward key presses to the screen's shortcut handler.
                itemView.KeyDown += this.RaiseShortcuts;
                this.allItemControls.Add(itemView);
            }

            return Task.CompletedTask;
        }

        // Remove excess item views...
        var controlsToRemove = this.allItemControls.Where(x => !this.CartControl.Items.Contains(x.Item)).ToList();

        // Only the tile list is trimmed here; the surviving tiles then take their matching item
        // and its on-hand quantity.
        foreach (var itemView in controlsToRemove)
        {
            this.allItemControls.Remove(itemView);
        }

        foreach (var itemView in this.allItemControls)
        {
            var nextItem = this.CartControl.Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
            itemView.SetItem(nextItem);
            itemView.SetActualQuantity(nextItem.QuantityOnHand);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A line view is sized 3 pixels narrower than Panel1.
    /// </summary>
    protected override void AddItemView(CartItem ct)
    {
        PurchaseItemView view = new PurchaseItemView(ct) { Width = Panel1.Width - 3 };
        this.Panel1.Controls.Add(view);
    }

    /// <summary>
    /// Removing a line view deletes its cart line and returns its quantity to the item, undoing the
    /// deduction made by AddCartItem. For example, 2 on hand plus a removed line of 3 gives 5.
    /// </summary>
    public override void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
    {
        PurchaseItemView ct = (PurchaseItemView)e.Control;
        if (ct == null)
        {
            return;
        }

        var item = this.Transaction.CartItems.Cast<CartItem>().Where(z => z.Equals(ct.CartItem)).FirstOrDefault();

        if (item != null)
        {
            this.Transaction.CartItems.Remove(item);
        }

        // The quantity is returned even when no matching line was found in the transfer.
        ct.CartItem.Item.QuantityOnHand += ct.CartItem.Quantity;
    }
}
