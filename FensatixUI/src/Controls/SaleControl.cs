/*
 * A sale-entry control built on the shared cart base. Items added through AddCartItem are checked
 * against the stock and expiry settings, merged into an existing line of the same type and ID, and
 * take their quantity off QuantityOnHand at once; removing a line's view gives that stock back. A
 * check box switches wholesale pricing, which reprices every line. Save and Submit store the
 * Transaction through SellingSession, as a new sale or, in edit mode, as an alteration measured
 * against TransactionCopy. After a submit the sale either opens a payment dialog or is printed,
 * and Reset then builds a fresh Sale and hooks its events.
 */
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Inventory;
using FensatixUI.NonUI_Classes;

namespace FensatixUI.Controls;

public class SaleControl : CartControl
{
	private bool isWholesale;

	public CustomerView? CustomerView { get; set; }

	public bool IsWholesale
	{
		get => isWholesale;
		set
		{
			// Setting the same value again returns at once, so line prices are not rewritten and
			// no change notification fires.
			if (isWholesale == value) { return; }
            // Every line is repriced on a switch: true takes the item's WholesalePrice and false
            // restores the item's own UnitPrice, so a price typed onto a line is replaced either
            // way.
            if (value)
            {
                foreach (ICartItem cartItem in Transaction.CartItems)
                {
                    cartItem.UnitPrice = cartItem.Item.WholesalePrice;
                }
            }
            else
            {
                foreach (ICartItem cartItem in Transaction.CartItems)
                {
                    cartItem.UnitPrice = cartItem.Item.UnitPrice;
                }
            }
            // The field changes only after all lines are repriced, so the getter never reports the
            // new mode while old prices remain.
            isWholesale = value;
			NotifyPropertyChanged(nameof(IsWholesale));
		}
	}

	/// <summary>
	/// The constructor puts the customer view in the top-left layout cell and wires the buttons,
	/// customer view and check box. It subscribes to customerView.CustomerChanged, so a null
	/// customerView throws here.
	/// </summary>
	public SaleControl(CustomerView? customerView, Sale? inventoryTransaction) : base(inventoryTransaction)
    {
		CustomerView = customerView;
        TableLayoutPanel1.Controls.Add(CustomerView, 0, 0);
        SubmitButton.Click += Submit_Transaction;
        ClearButton.Click += ClearButton_Click;
        SaveButton.Click += SaveButton_Click;
        CustomerView.CustomerChanged += CustomerView_CustomerChanged;
        CartCheckBox.CheckStateChanged += CartCheckBox_CheckStateChanged;
        CartCheckBox.Visible = true;
    }
    #region CardItemControl Events Setup

    /// <summary>
    /// Only Checked turns wholesale on. Unchecked and Indeterminate both give retail prices.
    /// </summary>
    private void CartCheckBox_CheckStateChanged(object? sender, EventArgs e)
    {
        if (sender is CheckBox checkBox)
        {
            if (checkBox.CheckState == CheckState.Checked)
            {
                IsWholesale = true;
                return;
            }
            else
            {
                IsWholesale = false;
                return;
            }
        }
    }
    #endregion
    /// <summary>
    /// Adds an item to the cart
    /// </summary>
    /// <param name="item"></param>
    protected override bool AddCartItem(ISaleable item, decimal quantity)
    {
        // Stock is checked only when negative inventory is disallowed, and services hold none.
        // QuantityOnHand is lowered on every add, so later checks already count what is in the
        // cart: with 5 on hand, adding 3 leaves 2, and adding 3 more is refused.
        if (FensatixSettings.Default.AllowNegativeInventory == false && !(item is Service))
        {
            if (item.QuantityOnHand <= 0)
            {
                MessageBox.Show("Item is Out of Stock!", "Galrirex Says:");
                return false;
            }
            if (item.QuantityOnHand < quantity) 
            { 
                MessageBox.Show("Cannot Sell more than you have!", "Galrirex Says:"); 
                return false;
            }
        }
        // Services skip the expiry test. Because the comparison is with DateTime.Now, an item
        // whose expiry time passed earlier today is refused.
        if(FensatixSettings.Default.SellExpiredItem == false && item.ExpiryDate < DateTime.Now && !(item is Service))
        {
            MessageBox.Show("Cannot sell expired item!", "Galrirex Says:");
            return false;
        }
        // This is set before the merge check, so it also records an add that only raises an
        // existing line.
        lastItemAdded = item;
        // A line matches on both runtime type and ID, so an inventory item and a service sharing
        // an ID stay on separate lines. Cast<CartItem> expects every line in the cart to be a
        // CartItem.
        CartItem? cartItem = Transaction.CartItems.Cast<CartItem>().Where(y => y.Item.GetType() == item.GetType() && y.Item.ID == item.ID).FirstOrDefault();
		if (cartItem is not null)
		{
			// A merge keeps the line's existing price and view and only raises its quantity. For
			// example, adding 2 to a line of 3 gives 5. Quantity returns to 1 for the next entry.
			cartItem.Quantity += quantity;
			item.QuantityOnHand -= quantity;
            Quantity = 1;
            return true;
		}
        // A new line starts with a fixed discount of zero. Its price is whatever the CartItem
        // constructor sets, unless wholesale mode overrides it below.
        cartItem = new CartItem(item, quantity, DiscountType.Fixed, 0M);

        if (IsWholesale == true)
        {
            cartItem.UnitPrice = cartItem.Item.WholesalePrice;
        }
        // The view is added before the line joins CartItems.
        AddItemView(cartItem);
        Transaction.CartItems.Add(cartItem);
        item.QuantityOnHand -= quantity;
        Quantity = 1;
        return true;
    }

    /// <summary>
    /// A line leaving the cart gives back the stock its add took.
    /// </summary>
    public override void Panel1_ControlRemoved(object? sender, ControlEventArgs e)
    {
        // This returns the line's current quantity, which covers every merged add: two adds of 3
        // followed by a removal restore 6.
        if (e.Control is CartItemView cartItemView)
            cartItemView.CartItem.Item.QuantityOnHand += cartItemView.CartItem.Quantity;
        base.Panel1_ControlRemoved(sender, e);
    }

    /// <summary>
    /// This keeps the sale's Customer matched to the view's selection. It does nothing when
    /// Transaction is not a Sale.
    /// </summary>
    private void CustomerView_CustomerChanged(object? sender, EventArgs e)
    {
        if(Transaction is Sale transaction)
        {
            transaction.Customer = this.CustomerView.Customer;
        }
    }

    /// <summary>
    /// Save stores the sale without payment or printing and leaves the cart open for further
    /// changes.
    /// </summary>
    private async void SaveButton_Click(object? sender, EventArgs e)
    {
        var saleCopy = Transaction as Sale;
        if(saleCopy is not null)
        {
            // A positive ID together with a baseline marks a sale that is already stored, so it is
            // altered rather than added again.
            if(saleCopy.ID > 0 && TransactionCopy is not null)
            {
                FensatixResponse fensatixResponse = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, saleCopy);
                if(fensatixResponse.Status == false)
                {
                    MessageBox.Show(fensatixResponse.Response, "Galrirex Says:");
                    return;
                }
                // The stored state is the baseline of the next alteration.
                TransactionCopy = (Sale)saleCopy.DeepCopy();
            }
            else
            {
                try
                {
                    FensatixResponse fensatixResponse = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, saleCopy);
                    if(fensatixResponse.Status == false)
                    {
                        MessageBox.Show(fensatixResponse.Response, "Galrirex Says:");
                        return;
                    }
                }
                catch (Exception exception)
                {

                    MessageBox.Show(exception.Message);
                    return;
                }
                // After a first add, the stored state becomes the baseline and EditMode turns on,
                // so the next save alters this sale.
                TransactionCopy = (Sale)saleCopy.DeepCopy();
                EditMode = true;
            }
        }
    }

    private void ClearButton_Click(object? sender, EventArgs e)
    {
        Reset();
    }

    /// <summary>
    /// The print count comes from the setting text: "Print 1" passes 1, "Print 2" passes 2 and
    /// "Custom" passes 0. Any other value prints nothing.
    /// </summary>
    private void Print()
    {
        var printHelper = new InventoryTransactionPrintHelper(Transaction, false);
		if(FensatixSettings.Default.SalesPrintOption == "Print 1")
		{
            printHelper.Print(1);
        }
        else if (FensatixSettings.Default.SalesPrintOption == "Print 2")
        {
            printHelper.Print(2);
        }
		else if (FensatixSettings.Default.SalesPrintOption == "Custom")
		{
            printHelper.Print(0);
        }
    }

	/// <summary>
	/// This shows the receipt control in a modal form sized to the control, with 25 extra pixels of
	/// height. The form closes itself when the control is removed from it. ShowDialog blocks until
	/// then, so the cart resets and the saved notification fires only after the receipt form
	/// closes.
	/// </summary>
	private void GoToPayment(Sale sale)
	{
        NewReceiptControl newReceiptControl = new NewReceiptControl(sale);
        newReceiptControl.Location = new Point(0, 0);
        Form form = new Form();
        form.Height = newReceiptControl.Height + 25;
        form.Width = newReceiptControl.Width;
        form.Text = "New Receipt";
        form.StartPosition = FormStartPosition.CenterScreen;
        form.ControlRemoved += (sender, eventArgs) => 
        {
            form.Close();
        };
        form.Controls.Add(newReceiptControl);
        form.ShowDialog();
        Reset();
        NotifyTransactionSaved();
    }

    /// <summary>
    /// Submit branches on SubmitAsPaid. A paid sale goes to the payment dialog, and any other sale
    /// is printed. Both paths store a deep copy, add or alter chosen by EditMode and
    /// TransactionCopy, so the stored object is separate from the one bound to the cart.
    /// </summary>
    private async void Submit_Transaction(object? sender, EventArgs e)
    {
        if(Transaction is Sale sale)
        {
            if(SubmitAsPaid == true)
            {
                try
                {
                    if (EditMode == true && TransactionCopy is not null)
                    {
                        Sale saleCopy = (Sale)sale.DeepCopy();
                        FensatixResponse response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, saleCopy);
                        if (response.Status == false)
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }
                        else
                        {
                            GoToPayment(saleCopy);
                            return;
                        }
                    }
                    else
                    {
                        // DeepCopy returns ISale, so the runtime type is tested before the copy is
                        // sent as a Sale.
                        ISale saleCopy = sale.DeepCopy();
						if (saleCopy is Sale saleObject)
                        {
                            FensatixResponse response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, saleObject);
                            if (response.Status == false)
                            {
                                MessageBox.Show(response.Response, "Galrirex Says:");
                                return;
                            }
                            else
                            {
                                GoToPayment(saleObject);
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Transaction type error", "Galrirex Says:");
                        }
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Galrirex Says:");
					return;
                } 
            }
            else
            {
                // On success the cart's own sale is printed before Reset replaces it.
                if (EditMode == true && TransactionCopy is not null)
                {
                    FensatixResponse response = await SellingSession.AlterTransactionAsync(ActivitySession.CurrentSession, TransactionCopy, (Sale)sale.DeepCopy());
                    if (response.Status == true)
                    {
                        Print();
                        Reset();
                        NotifyTransactionSaved();
                        return;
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
                        Sale saleCopy = (Sale)sale.DeepCopy();
                        FensatixResponse response = await SellingSession.AddTransactionAsync(ActivitySession.CurrentSession, saleCopy);
                        if (response.Status == true)
                        {
                            // The ID is copied back from the stored copy so that Print, which
                            // reads Transaction, prints the assigned ID.
                            sale.ID = saleCopy.ID;
                            Print();
                            Reset();
                            NotifyTransactionSaved();
                            return;
                        }
                        else
                        {
                            MessageBox.Show(response.Response, "Galrirex Says:");
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message, "Galrirex Says:");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reset_Selection runs first, so the new Sale takes the reset customer along with the current
    /// user's ID and location. Handlers are attached to the new transaction and its CartItems,
    /// because earlier subscriptions belonged to the replaced object.
    /// </summary>
    internal void Reset()
    {
        CustomerView.Reset_Selection();
        Transaction = new Sale(CustomerView.Customer, ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location);
        Panel1.Controls.Clear();
        // With the "N2" format the total shows as 0.00 (with the current culture's separator), and
        // the item count shows as 0.
        SubmitButton.Text = 0.ToString("N2");
        ItemsCountButton.Text = 0.ToString();
        EditMode = false;
        Transaction.PropertyChanged += Transaction_PropertyChanged;
        Transaction.CartItems.CollectionChanged += CartItems_CollectionChanged;
    }

    /// <summary>
    /// Customers and both repositories are reloaded before LoadDataAsync, so it reads the refreshed
    /// data.
    /// </summary>
    public override async Task RefreshData()
    {
        await CustomerView.ReloadData();
        await InventorySqlRepository.RefreshAsync();
        await ServiceSqlRepository.RefreshAsync();
        await LoadDataAsync();
    }

	/// <summary>
	/// The data loads first, and the suggestions load after it finishes.
	/// </summary>
	public async Task LoadFreshData()
	{
        CustomerView.LoadFreshData();
        await LoadDataAsync();
        await LoadSuggestions();
    }
}
