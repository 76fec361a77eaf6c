using System.Collections.Specialized;
using System.ComponentModel;
using Fensatix.Core;
using Fensatix.DataAccess.Inventory;
using FensatixUI.NonUI_Classes;

namespace FensatixUI.Controls;

/// <summary>
/// Base of the cart screens: the item tiles the user picks from, the quantity box, the cart lines
/// in Panel1, and the Save, Clear and Submit buttons. A subclass puts its party picker in cell 0,0
/// of TableLayoutPanel1, wires the buttons and decides what an added line does to stock.
/// </summary>
public partial class CartControl : IFensatixPage
{
    protected InventoryTransaction _transaction;
    protected ISaleable lastItemAdded;
    protected List<SmallItemView> allItemControls = new();

    /// <summary>
    /// Raised after a subclass has stored its transaction and reset the screen.
    /// </summary>
    public event EventHandler? TransactionSaved;

    /// <summary>
    /// A plain setter: whoever replaces the transaction attaches the handlers to the new one.
    /// </summary>
    public InventoryTransaction Transaction
    {
        get => _transaction;
        set => _transaction = value;
    }

    /// <summary>
    /// Snapshot of the transaction as last stored, the baseline the next alteration is made against.
    /// </summary>
    public InventoryTransaction? TransactionCopy { get; set; }

    public bool EditMode { get; set; }

    /// <summary>
    /// Everything the tiles are built from.
    /// </summary>
    public List<ISaleable> Items { get; } = new();

    /// <summary>
    /// The quantity the next item goes into the cart with. It reads and writes the quantity box
    /// itself, so the two never disagree.
    /// </summary>
    public decimal Quantity
    {
        get => QuantityNumericUpDown.Value;
        set => QuantityNumericUpDown.Value = value;
    }

    public bool SubmitAsPaid
    {
        get => PaidCheckBox.Checked;
        set => PaidCheckBox.Checked = value;
    }

    public CartControl(InventoryTransaction? transaction)
    {
        InitializeComponent();
        _transaction = transaction;
        if (_transaction is not null)
        {
            _transaction.PropertyChanged += Transaction_PropertyChanged;
            _transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
            foreach (CartItem cartItem in _transaction.CartItems)
            {
                AddItemView(cartItem);
            }
        }
        // Shows the total and the line count of the transaction handed in.
        Transaction_PropertyChanged(this, new PropertyChangedEventArgs(null));
        CartItems_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// A screen opened without a transaction starts an empty one through its own Clear handler.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (_transaction is null)
        {
            InvokeOnClick(ClearButton, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Adds the quantity to the item's line, or starts a line. Stock is left alone.
    /// </summary>
    protected virtual bool AddCartItem(ISaleable item, decimal quantity)
    {
        lastItemAdded = item;
        CartItem? cartItem = _transaction.CartItems.Cast<CartItem>()
            .Where(x => x.Item.GetType() == item.GetType() && x.Item.ID == item.ID).FirstOrDefault();
        if (cartItem is not null)
        {
            cartItem.Quantity += quantity;
            Quantity = decimal.One;
            return true;
        }
        cartItem = new CartItem(item, quantity, DiscountType.None, decimal.Zero);
        AddItemView(cartItem);
        _transaction.CartItems.Add(cartItem);
        Quantity = decimal.One;
        return true;
    }

    protected virtual void AddItemView(CartItem ct)
    {
        CartItemView view = new(ct) { Width = Panel1.Width - 3 };
        Panel1.Controls.Add(view);
    }

    /// <summary>
    /// Drops the line of a view taken out of the cart panel.
    /// </summary>
    public virtual void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
    {
        if (e.Control is not CartItemView cartItemView || _transaction is null) return;
        var cartItem = _transaction.CartItems.Cast<CartItem>().Where(x => x.Equals(cartItemView.CartItem)).FirstOrDefault();
        if (cartItem is not null)
        {
            _transaction.CartItems.Remove(cartItem);
        }
    }

    protected virtual void Transaction_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        SubmitButton.Text = (_transaction?.TotalAmount ?? decimal.Zero).ToString("N2");
    }

    protected virtual void CartItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ItemsCountButton.Text = (_transaction?.CartItems.Count ?? 0).ToString();
    }

    /// <summary>
    /// Reloads the item caches from the database, then the tiles.
    /// </summary>
    public virtual async Task RefreshData()
    {
        await InventorySqlRepository.RefreshAsync();
        await ServiceSqlRepository.RefreshAsync();
        await LoadDataAsync();
    }

    public override Task ReloadDataAsync()
    {
        return RefreshData();
    }

    /// <summary>
    /// Lists the stock held at the session's location and the active services, then shows them.
    /// </summary>
    public override async Task LoadDataAsync()
    {
        Items.Clear();
        Items.AddRange(InventoryCache.ActiveInventory.Where(x => x.Location.ID == ActivitySession.CurrentSession.Location.ID));
        Items.AddRange(ServiceSqlRepository.All.Where(x => !x.IsInactive));
        await PopulateViewsAsync();
        await LoadSuggestions();
    }

    /// <summary>
    /// Keeps one tile per item: a tile whose item is listed again (same kind and ID) is rebound to
    /// the reloaded object, a new item gets a tile, and a tile whose item is gone is dropped.
    /// </summary>
    protected virtual Task PopulateViewsAsync()
    {
        var tiles = allItemControls.ToLookup(x => (x.Item.GetType(), x.Item.ID));
        var kept = new List<SmallItemView>();
        var taken = new HashSet<SmallItemView>();
        foreach (var item in Items)
        {
            var itemView = tiles[(item.GetType(), item.ID)].FirstOrDefault(x => !taken.Contains(x));
            if (itemView is null)
            {
                itemView = new SmallItemView(item, true);
                itemView.AddToCart += ItemView_AddToCart;
                itemView.KeyDown += RaiseShortcuts;
            }
            else
            {
                itemView.SetItem(item);
                itemView.SetActualQuantity(item.QuantityOnHand);
            }
            kept.Add(itemView);
            taken.Add(itemView);
        }
        allItemControls.Clear();
        allItemControls.AddRange(kept);
        return Task.CompletedTask;
    }

    private void ItemView_AddToCart(object? sender, EventArgs e)
    {
        if (sender is not SmallItemView itemView) return;
        // A number typed but not yet confirmed in the quantity box counts.
        QuantityNumericUpDown.CommitEdit();
        AddCartItem(itemView.Item, Quantity);
    }

    /// <summary>
    /// Shows the tiles whose item's name or barcode holds the search text; all of them when the
    /// search box is empty.
    /// </summary>
    public Task LoadSuggestions()
    {
        string query = SearchTextBox.Text.Trim();
        var suggestions = allItemControls
            .Where(x => query.Length == 0
                || (x.Item.Name?.IndexOf(query, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0
                || (x.Item.Barcode?.IndexOf(query, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0)
            .ToArray();
        ItemsFlowLayoutPanel.SuspendLayout();
        ItemsFlowLayoutPanel.Controls.Clear();
        ItemsFlowLayoutPanel.Controls.AddRange(suggestions);
        ItemsFlowLayoutPanel.ResumeLayout();
        return Task.CompletedTask;
    }

    private async void SearchTextBox_TextChanged(object? sender, EventArgs e)
    {
        await LoadSuggestions();
    }

    /// <summary>
    /// Tells listeners, then reads the items back from the database. Each cart moves the cached
    /// stock as lines come and go, and clearing the panel after a save moves it again, so the
    /// stored balances are read back; from the server, as the local copy RefreshAsync prefers
    /// does not follow the balances.
    /// </summary>
    protected async void NotifyTransactionSaved()
    {
        TransactionSaved?.Invoke(this, EventArgs.Empty);
        try
        {
            await InventorySqlRepository.RefreshRemoteAsync();
            await ServiceSqlRepository.RefreshAsync();
            await LoadDataAsync();
            await LoadSuggestions();
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "Galrirex Says:");
        }
    }

    /// <summary>
    /// F12 submits and Ctrl+S saves, from a tile, the search box or the quantity box.
    /// </summary>
    protected void RaiseShortcuts(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.F12)
        {
            e.Handled = true;
            InvokeOnClick(SubmitButton, EventArgs.Empty);
        }
        else if (e.Control && e.KeyCode == Keys.S)
        {
            e.Handled = true;
            InvokeOnClick(SaveButton, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A NumericUpDown that can take in the number being typed before its value is read.
    /// </summary>
    public class QuantityUpDown : NumericUpDown
    {
        public void CommitEdit() => ValidateEditText();
    }
}
