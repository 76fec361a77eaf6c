/*
 * Records stock written off against an expense account and keeps TotalAmount equal to the sum of
 * the lines' TotalCost plus OtherCharges minus Discount. The constructor wires three handlers:
 * changes to the cart collection, to each added line, and to the adjustment's own Discount and
 * OtherCharges all rerun that sum. It takes its session ID from ActivitySession.CurrentSession, so
 * a session must be set before one is created.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Fensatix.Core;

/// <summary>
/// The inventory "Write Off": stock charged at cost to an expense account.
/// </summary>
public class Adjustment : InventoryTransaction
{
    private Expense? expense;
    private string? explanation;

    public Expense? ExpenseAccount { get => expense; set => SetProperty(value, ref expense, "ExpenseAccount"); }
    public string? Explanation { get => explanation; set => SetProperty(value, ref explanation, "Explanation"); }
    public RefundStatus Status { get; set; }

    public override INamedBusinessObject Party => expense;
    public override string TypeName => typeInfo.ShortName;
    /// <summary>
    /// Pending only while Status is AwaitingApproval; every other refund status counts as settled.
    /// </summary>
    public override bool IsPending => Status == RefundStatus.AwaitingApproval;
    public override string TransactionStatus => Status.ToString();

    public Adjustment(Expense expense, int createdBy, IBusinessLocation location)
    {
        typeInfo = new TransactionTypeInfo("Inventory Write Off", "Write Off", "WOF");
        this.expense = expense;
        associatedUser = createdBy;
        this.location = location;
        sessionID = ActivitySession.CurrentSession.ID;
        TransactionDate = DateTime.Now;
        CartItems.CollectionChanged += Cartitems_CollectionChanged;
        PropertyChanged += Adjustment_PropertyChanged;
    }

    private void Adjustment_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Discount" || e.PropertyName == "OtherCharges")
        {
            // Example: lines costing 40 and 60 with OtherCharges 5 and Discount 10 give a total of
            // 95.
            TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
        }
    }

    public override void Cartitems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Lines that arrive by an Add get the line handler, so a later change to a line's quantity
        // or cost recomputes the total.
        if (e.NewItems != null && e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (var item in e.NewItems)
            {
                ((CartItem)item).PropertyChanged += CartItem_PropertyChanged;
            }
        }
        TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
    }

    public override void CartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        TotalAmount = CartItems.Select(x => x.TotalCost).Sum() + OtherCharges - Discount;
    }
}
