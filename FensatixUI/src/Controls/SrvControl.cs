/*
 * Runs a cart screen for SRV vouchers on top of CartControl. Picked inventory items and services
 * become CartItems in the shared transaction, and each one is shown as a PurchaseItemView in
 * Panel1. The transaction's property and collection events keep the submit button showing the
 * total and the count button showing the number of lines. Save stores the voucher, stays in edit
 * mode and keeps a deep copy as the baseline for later alterations. Submit stores the voucher,
 * prints it by the configured option and then calls Reset, which swaps in a fresh SRV and has to
 * rehook the handlers on it.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using FensatixUI.NonUI_Classes;

namespace FensatixUI.Controls;
public class SrvControl : CartControl
{

    #region Properties
    private SRV transaction;
    private ComboBox Cbx;
    /// <summary>
    /// The value must not be null, because the setter dereferences it at once. It hooks the
    /// handlers, builds a view for each line already in the voucher, then refreshes the total.
    /// </summary>
    public new SRV Transaction
    {
        get => transaction;
        set
        {
            transaction = value;
            transaction.PropertyChanged += Transaction_PropertyChanged;
            transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
            if (transaction.CartItems.Count > 0)
            {
                foreach (CartItem item in transaction.CartItems)
                {
                    AddItemView(item);
                }
            }
            // Calling the handler directly with a null property name writes the current total to
            // the submit button, because the handler ignores its arguments.
            Transaction_PropertyChanged(null, new PropertyChangedEventArgs(null));
        }
    }
    #endregion
    #region Constructor(s)
    public SrvControl(SRV srv) : base(srv)
    {
        transaction = srv;
        // The text of this location picker becomes transaction.Source on every save and submit.
        Cbx = new ComboBox
        {
            Size = new Size(200, 24),
            DataSource = BusinessLocationSqlRepository.All
        };
        TableLayoutPanel1.Controls.Add(Cbx, 0, 0);
        SubmitButton.Click += Submit_Transaction;
        ClearButton.Click += ClearButton_Click;
        SaveButton.Click += SaveButton_Click;
    }
    #endregion
    #region Event Handlers and Helpers
    /// <summary>
    /// A match needs both the same runtime type and the same ID, so an inventory item and a service
    /// that share an ID stay separate lines. For example, adding quantity 2 of item 7 when its line
    /// holds 3 gives 5, with no new view. Either way Quantity resets to one, and the result is
    /// always true.
    /// </summary>
    protected override bool AddCartItem(ISaleable item, decimal quantity)
    {
        lastItemAdded = item;
        var existingItem = transaction.CartItems.Cast<CartItem>()
            .Where(y => y.Item.GetType() == item.GetType() && y.Item.ID == item.ID)
            .FirstOrDefault();
        if (existingItem != null)
        {
            existingItem.Quantity += quantity;
            Quantity = decimal.One;
            return true;
        }
        CartItem cartItem = new(item, quantity, DiscountType.None, decimal.Zero);
        AddItemView(cartItem);
        transaction.CartItems.Add(cartItem);
        Quantity = decimal.One;
        return true;
    }
    protected override void AddItemView(CartItem ct)
    {
        PurchaseItemView itemView = new(ct);
        itemView.Width = Panel1.Width - 3;
        Panel1.Controls.Add(itemView);
    }
    /// <summary>
    /// Only PurchaseItemView controls count here. The CartItem found by Equals is removed, which
    /// raises CollectionChanged and updates the count button.
    /// </summary>
    public override void Panel1_ControlRemoved(object sender, ControlEventArgs e)
    {
        if (e.Control is not PurchaseItemView ct) return;
        var existingItem = transaction.CartItems.Cast<CartItem>()
            .Where(z => z.Equals(ct.CartItem))
            .FirstOrDefault();
        if (existingItem != null)
            transaction.CartItems.Remove(existingItem);
        // Adding a line left the item's quantity on hand alone, so removing its view does too.
    }
    /// <summary>
    /// An ID above zero together with a baseline copy means alter, using the copy as the
    /// before-state; anything else means add. On a failed response or an exception the message is
    /// shown and the method returns, so the baseline is left unchanged.
    /// </summary>
    private async void SaveButton_Click(object? sender, EventArgs e)
    {
        transaction.Source = Cbx.Text;
        if (transaction.ID > 0 && TransactionCopy != null)
        {
            try
            {
                var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, transaction);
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
            TransactionCopy = transaction.DeepCopy();

        }
        else
        {
            try
            {
                var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, transaction);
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
            // With the copy in place and EditMode set, the next save or submit goes down the
            // alteration path.
            TransactionCopy = transaction.DeepCopy();
            EditMode = true;
        }
    }
    private void ClearButton_Click(object? sender, EventArgs e)
    {
        Reset();
    }
    /// <summary>
    /// Any option value other than the three listed prints nothing.
    /// </summary>
    private void Print()
    {
        var printer = new InventoryTransactionPrintHelper(transaction, true);
        if (FensatixSettings.Default.SalesPrintOption == "Print 1")
            printer.Print(1);
        else if (FensatixSettings.Default.SalesPrintOption == "Print 2")
            printer.Print(2);
        else if (FensatixSettings.Default.SalesPrintOption == "Custom")
            printer.Print(0);
    }
    /// <summary>
    /// In edit mode the stored voucher is altered. Otherwise a deep copy is added, and after
    /// success the copy's ID is read back.
    /// </summary>
    private async void Submit_Transaction(object? sender, EventArgs e)
    {
        transaction.Source = Cbx.Text;
        if (EditMode && TransactionCopy != null)
        {
            try
            {
                var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, transaction);
                if (response.Status)
                {
                    // Print has to run before Reset, because Reset replaces the transaction that
                    // Print reads.
                    Print();
                    Reset();
                    NotifyTransactionSaved();
                }
                else
                {
                    MessageBox.Show(response.Response, "Galrirex Says:");
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Galrirex Says:");
            }
        }
        else
        {
            try
            {
                SRV srvCopy = transaction.DeepCopy();
                var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, srvCopy);
                if (response.Status)
                {
                    // Print works from the live voucher, so it takes the stored copy's ID first.
                    transaction.ID = srvCopy.ID;
                    Print();
                    Reset();
                    NotifyTransactionSaved();
                }
                else
                {
                    MessageBox.Show(response.Response, "Galrirex Says:");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Galrirex Says:");
            }
        }
    }
    #endregion
    protected override void CartItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // While no transaction is set, the button is left as it is.
        if (transaction != null)
            ItemsCountButton.Text = transaction.CartItems.Count.ToString();
    }
    protected override void Transaction_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (transaction != null)
            SubmitButton.Text = transaction.TotalAmount.ToString("N2");
    }
    internal void Reset()
    {
        // The new transaction keeps the previous source (none when the screen opened without a
        // transaction). Its handlers are hooked here because it is a new instance, and the
        // counters are zeroed directly because it raises no events.
        transaction = new SRV(transaction?.Source, ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location);
        Panel1.Controls.Clear();
        SubmitButton.Text = 0.ToString("N2");
        ItemsCountButton.Text = 0.ToString();
        // Clearing EditMode makes the next submit add a new voucher instead of altering one.
        EditMode = false;
        transaction.PropertyChanged += Transaction_PropertyChanged;
        transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
    }

    /// <summary>
    /// The repositories refresh first so that LoadDataAsync reads fresh lists; suggestions are
    /// loaded last, on top of the new data.
    /// </summary>
    public override async Task RefreshData()
    {
        await BusinessLocationSqlRepository.RefreshAsync();
        await InventorySqlRepository.RefreshAsync();
        await ServiceSqlRepository.RefreshAsync();
        await LoadDataAsync();
        await LoadSuggestions();
    }

    public override async Task LoadDataAsync()
    {
        // Items is cleared first so repeated loads do not duplicate entries. It then holds the
        // active inventory followed by all services.
        Items.Clear();
        Items.AddRange(InventoryCache.ActiveInventory);
        Items.AddRange(ServiceSqlRepository.All);
        await PopulateViewsAsync();
    }
    public async Task LoadFreshData()
    {
        await LoadDataAsync();
    }
}
