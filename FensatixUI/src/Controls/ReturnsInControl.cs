/*
 * Edits a return from a customer as a cart. Adding an item raises its QuantityOnHand, removing its
 * tile lowers it again, and the chosen customer is copied onto the transaction before every save
 * or submit. Save stores the transaction and keeps it open. It alters the return against the
 * snapshot in TransactionCopy when the return has a positive ID and a snapshot exists, and adds it
 * otherwise. Submit stores it the same way and, on success, resets to a fresh, empty return and
 * calls NotifyTransactionSaved. The customer view, the cart panel and _transaction are state that
 * every handler shares.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.Controls;

public class ReturnsInControl : CartControl
{
    public CustomerView CustomerView { get; set; }
    /// <summary>
    /// Puts the customer picker in the first layout cell and wires the three buttons; each handler
    /// acts only while _transaction is a ReturnsIn.
    /// </summary>
    public ReturnsInControl(CustomerView customerView, ReturnsIn returnsIn) : base(returnsIn)
    {
        CustomerView = customerView;
        TableLayoutPanel1.Controls.Add(CustomerView, 0, 0);
        SubmitButton.Click += Submit_Transaction;
        ClearButton.Click += ClearButton_Click;
        SaveButton.Click += SaveButton_Click;
    }

    private async void SaveButton_Click(object? sender, EventArgs e)
    {
        if (_transaction is ReturnsIn returnIn)
        {
            returnIn.Customer = CustomerView.Customer;
            
            // A failed alteration keeps the old snapshot, so a retry still compares against the
            // last stored state.
            if (returnIn.ID > 0 && TransactionCopy != null)
            {
                try
                {
                    var response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy,returnIn);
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
                TransactionCopy = returnIn.DeepCopy();
            }
            else
            {
                try
                {
                    var response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, returnIn);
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
                TransactionCopy = returnIn.DeepCopy();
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
        if (_transaction is ReturnsIn returnsIn)
        {
            // Both branches choose between alter and add the same way. When SubmitAsPaid is false
            // the add sends a deep copy, while the other paths send the live object. A false
            // status returns without a message and leaves the cart untouched.
            if (SubmitAsPaid)
            {
                returnsIn.Customer = CustomerView.Customer;
                try
                {
                    // A stored draft is altered against its snapshot, not added a second time.
                    var result = EditMode && TransactionCopy != null
                        ? await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, returnsIn)
                        : await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, returnsIn);
                    if (!result.Status) return;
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
                returnsIn.Customer = CustomerView.Customer;
                if (EditMode && TransactionCopy != null)
                {
                    try
                    {
                        var result = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, returnsIn);
                        if (!result.Status) return;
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
                        var result = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, returnsIn.DeepCopy());
                        if (!result.Status) return;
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
    }


    /// <summary>
    /// Starts a new, empty return built from the reset customer, the session's user ID and its
    /// location. _transaction is replaced before Panel1 is cleared, so any removal handling during
    /// the clear searches the new, empty cart. Handlers are attached to the new object because the
    /// earlier subscriptions stay on the replaced one.
    /// </summary>
    private void Reset()
    {
        CustomerView.Reset_Selection();
        _transaction = new ReturnsIn(CustomerView.Customer, ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location);
        Panel1.Controls.Clear();
        SubmitButton.Text = 0.ToString("N2");
        ItemsCountButton.Text = 0.ToString();
        EditMode = false;
        _transaction.PropertyChanged += Transaction_PropertyChanged;
        _transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
    }
    

    public override async Task RefreshData()
    {
        await CustomerView.ReloadData();
        CustomerView.Reset_Selection();
        // The repository is refreshed before LoadDataAsync so the item list is rebuilt from
        // current data.
        await InventorySqlRepository.RefreshAsync();
        await LoadDataAsync();
        await LoadSuggestions();
    }

    /// <summary>
    /// Lines match by the item's runtime type and ID, so two kinds of item that share an ID stay
    /// separate. A returned item adds stock locally with no stock check: with 5 on hand, adding 2
    /// raises the line by 2 and on hand to 7. Quantity goes back to 1, and the method always
    /// returns true.
    /// </summary>
    protected override bool AddCartItem(ISaleable item, decimal quantity)
    {
        lastItemAdded = item;
        var result = _transaction.CartItems.Cast<CartItem>()
            .Where(x => x.Item.GetType() == item.GetType() && x.Item.ID == item.ID).FirstOrDefault();
        if (result is not null)
        {
            result.Quantity += quantity;
            item.QuantityOnHand += quantity;
            Quantity = decimal.One;
            return true;
        }
        result = new CartItem(item, quantity, DiscountType.None, decimal.Zero);
        AddItemView(result);
        _transaction.CartItems.Add(result);
        item.QuantityOnHand += quantity;
        Quantity = decimal.One;
        return true;
    }

    /// <summary>
    /// Undoes an add for CartItemView tiles only. The tile's quantity comes off QuantityOnHand even
    /// when no cart line matched, so 7 on hand with a line of 2 drops back to 5.
    /// </summary>
    public override void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
    {
        if (e.Control is not CartItemView cartItemView) return;
        var cartItem = _transaction.CartItems.Cast<CartItem>().Where(x => x.Equals(cartItemView.CartItem)).FirstOrDefault();
        if (cartItem is not null)
        {
            _transaction.CartItems.Remove(cartItem);
        }

        cartItemView.CartItem.Item.QuantityOnHand -= cartItemView.CartItem.Quantity;
    }
}
