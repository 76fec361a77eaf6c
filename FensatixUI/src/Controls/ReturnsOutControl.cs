/*
 * Edits a return to a supplier as a cart. Adding an item lowers its QuantityOnHand and removing
 * its tile raises it again, with a stock check unless negative inventory is allowed. Save and
 * Submit store the transaction through SellingSession, altering it against the TransactionCopy
 * snapshot when one applies and adding it otherwise. Submit then resets to a fresh, empty return
 * and notifies listeners. The picker list is built from active inventory plus services, and its
 * tiles are kept across reloads and matched to the fresh items by kind and ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.Controls;

public class ReturnsOutControl : CartControl
{
    public SupplierView SupplierView { get; set; }
    
    /// <summary>
    /// Places the supplier picker in the first layout cell and wires Submit, Clear and Save; each
    /// handler does nothing unless _transaction is a ReturnsOut.
    /// </summary>
    public ReturnsOutControl(SupplierView supplierView, ReturnsOut returnsOut) : base(returnsOut)
    {
        SupplierView = supplierView;
        TableLayoutPanel1.Controls.Add(SupplierView, 0, 0);
        SubmitButton.Click += Submit_Transaction;
        ClearButton.Click += ClearButton_Click;
        SaveButton.Click += SaveButton_Click;
    }

    private async void SaveButton_Click(object? sender, EventArgs e)
    {
        if (_transaction is ReturnsOut returnOut)
        {
            returnOut.Supplier = SupplierView.Supplier;

            if (returnOut.ID > 0 && TransactionCopy != null)
            {
                try
                {
                    var response =
                        await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, returnOut);
                    if (!response.Status)
                    {
                        MessageBox.Show(response.Response, @"Galrirex Says:");
                        return;
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                    return;
                }
                // The stored state is the baseline of the next alteration.
                TransactionCopy = returnOut.DeepCopy();
            }
            else
            {
                try
                {
                    var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, returnOut);
                    if (!response.Status)
                    {
                        MessageBox.Show(response.Response, @"Galrirex Says:");
                        return;
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                    return;
                }

                // The snapshot plus EditMode make a later Submit alter this stored return instead
                // of adding it again.
                TransactionCopy = returnOut.DeepCopy();
                EditMode = true;
            }
        }
    }
    
    private void ClearButton_Click(object? sender, EventArgs e)
    {
        Reset();
    }

    private async void Submit_Transaction(object? sender, EventArgs e)
    {
        if (_transaction is ReturnsOut returnsOut)
        {
            returnsOut.Supplier = SupplierView.Supplier;
            // A false status is shown and the cart is left as it is; only success resets it.
            if (EditMode && TransactionCopy != null)
            {
                try
                {
                    var result = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, returnsOut);
                    if (!result.Status)
                    {
                        MessageBox.Show(result.Response, @"Galrirex Says:");
                        return;
                    }

                    Reset();
                    NotifyTransactionSaved();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, @"Galrirex Says:");
                }
            }
            else
            {
                try
                {
                    var result = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, returnsOut.DeepCopy());
                    if (!result.Status)
                    {
                        MessageBox.Show(result.Response, @"Galrirex Says:");
                        return;
                    }

                    Reset();
                    NotifyTransactionSaved();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, @"Galrirex Says:");
                }
            }
        }
    }


    /// <summary>
    /// Builds a new, empty return from the reset supplier, the session user ID and its location.
    /// _transaction is replaced before Panel1 is cleared, and handlers go on the new object since
    /// the old subscriptions stay on the replaced one.
    /// </summary>
    private void Reset()
    {
        SupplierView.Reset_Selection();
        _transaction = new ReturnsOut(SupplierView.Supplier, ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location);
        Panel1.Controls.Clear();
        SubmitButton.Text = 0.ToString("N2");
        ItemsCountButton.Text = 0.ToString();
        EditMode = false;
        _transaction.PropertyChanged += Transaction_PropertyChanged;
        _transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
    }
    

    public override async Task RefreshData()
    {
        // The supplier selection is not reset here. The repository is refreshed before
        // LoadDataAsync so the rebuilt list uses current data.
        await SupplierView.ReloadData();
        await InventorySqlRepository.RefreshAsync();
        await LoadDataAsync();
        await LoadSuggestions();
    }

    protected override bool AddCartItem(ISaleable item, decimal quantity)
    {
        // Stock is checked against what is still on hand after earlier adds of the same item. With
        // 5 on hand, adding 3 leaves 2, and a second add of 3 is refused because 2 < 3. Zero or
        // less on hand refuses any add, and a refused add returns false with Quantity unchanged.
        if (!FensatixSettings.Default.AllowNegativeInventory)
        {
            if (item.QuantityOnHand <= 0)
            {
                MessageBox.Show("Item is Out of Stock!",@"Galrirex Says:");
                return false;
            }
            if (item.QuantityOnHand < quantity)
            {
                MessageBox.Show("Cannot return more than you have!",@"Galrirex Says:");
                return false;
            }
        }
        
        lastItemAdded = item;
        // Lines match by runtime type and ID. A repeat add grows the existing line instead of
        // adding a tile, and Quantity goes back to 1.
        var result = _transaction.CartItems.Cast<CartItem>()
            .Where(x => x.Item.GetType() == item.GetType() && x.Item.ID == item.ID).FirstOrDefault();
        if (result is not null)
        {
            result.Quantity += quantity;
            item.QuantityOnHand -= quantity;
            Quantity = decimal.One;
            return true;
        }
        result = new CartItem(item, quantity, DiscountType.None, decimal.Zero);
        AddItemView(result);
        _transaction.CartItems.Add(result);
        item.QuantityOnHand -= quantity;
        Quantity = decimal.One;
        return true;
    }

    /// <summary>
    /// Cart lines use PurchaseItemView tiles 3 pixels narrower than the panel, the only tile type
    /// the removal handler recognises.
    /// </summary>
    protected override void AddItemView(CartItem ct)
    {
        var tile = new PurchaseItemView(ct) { Width = Panel1.Width - 3 };
        Panel1.Controls.Add(tile);
    }

    /// <summary>
    /// Undoes an add: the tile's quantity goes back on hand even when no line matched, so 2 on hand
    /// with a line of 3 returns to 5.
    /// </summary>
    public override void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
    {
        if (e.Control is not PurchaseItemView cartItemView) return;
        var cartItem = _transaction.CartItems.Cast<CartItem>().Where(x => x.Equals(cartItemView.CartItem)).FirstOrDefault();
        if (cartItem is not null)
        {
            _transaction.CartItems.Remove(cartItem);
        }

        cartItemView.CartItem.Item.QuantityOnHand += cartItemView.CartItem.Quantity;
    }

    public override async Task LoadDataAsync()
    {
        // Services are listed alongside inventory, so both kinds can be added to the return; the
        // tiles are then refreshed from this list.
        Items.Clear();
        Items.AddRange(InventoryCache.ActiveInventory);
        Items.AddRange(ServiceSqlRepository.All);
        await PopulateViewsAsync();
    }

    /// <summary>
    /// Tiles are kept and reused. Equal counts refresh every tile, a larger Items list also gets
    /// tiles for new entries, and a smaller one drops tiles whose item is gone. Each remaining
    /// tile's kind and ID must still be in Items, or First() throws.
    /// </summary>
    protected override Task PopulateViewsAsync()
    {
        List<ISaleable> allItemsWithControls;
        // Only the counts are compared. Equal counts assume the same entries, and each tile gets
        // its fresh item and on-hand quantity.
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

        if (Items.Count > allItemControls.Count)
        {
            // The tiles' items are copied into a list first, so adding new tiles to
            // allItemControls below does not change what counts as already shown. Contains uses
            // the items' equality, so whether a fresh item matches an old tile's item depends on
            // how ISaleable instances compare.
            allItemsWithControls = allItemControls.Select(x => x.Item).ToList();
            var differences = Items.Where(x=> !allItemsWithControls.Contains(x));
            foreach (var itemView in allItemControls)
            {
                var item = Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
                itemView.SetItem(item);
                itemView.SetActualQuantity(item.QuantityOnHand);
            }
            foreach (var ct in differences)
            {
                var tile = new SmallItemView(ct, true);
                allItemControls.Add(tile);
                tile.AddToCart += (_, _) =>
                {
                    // Commits a half-typed quantity and pushes the control's first data binding to
                    // its source before AddCartItem reads Quantity.
                    QuantityNumericUpDown.CommitEdit();
                    if (DataBindings.Count > 0)
                    {
                        DataBindings[0]?.WriteValue();
                    }
                    // A reload gives the tile a fresh item, so the tile's current item is added.
                    AddCartItem(tile.Item, Quantity);
                };
                tile.KeyDown += RaiseShortcuts;
            }
            return Task.CompletedTask;
        }

        // Reached when Items shrank. The list is materialised before removal, so allItemControls
        // is not changed while it is being enumerated.
        var removedItems = allItemControls.Where(x => !Items.Contains(x.Item)).ToList();
        foreach (var itemView in removedItems)
        {
            allItemControls.Remove(itemView);
        }
        foreach (var itemView in allItemControls)
        {
            var item = Items.Where(x => x.GetType() == itemView.Item.GetType() && x.ID.Equals(itemView.Item.ID)).First();
            itemView.SetItem(item);
            itemView.SetActualQuantity(item.QuantityOnHand);
        }
        return Task.CompletedTask;
    }
}
