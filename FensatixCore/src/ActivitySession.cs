using System;
using System.Collections.Generic;

namespace Fensatix.Core;

/// <summary>
/// One user's working session at one location. The current session stamps every new transaction
/// with its ID, and the selling and cash handling sessions keep its history and queues.
/// </summary>
public class ActivitySession : ActivitySummary, IActivitySessionEvents
{
    private static ActivitySession? currentSession;

    public static ActivitySession CurrentSession => currentSession;

    public static void SetCurrentSession(ActivitySession? session)
    {
        currentSession = session;
    }

    public ActivitySession(IApplicationUser user, IBusinessLocation location)
    {
        HostUser = user;
        Location = location;
    }

    public int ID { get; set; }
    public IApplicationUser HostUser { get; }
    public IBusinessLocation Location { get; }
    public string HostDevice { get; set; }
    public SessionStatus Status { get; set; }

    /// <summary>
    /// Saved transactions that still await payment.
    /// </summary>
    public List<IPayableTransaction> PendingTransactions { get; } = new();

    /// <summary>
    /// Unpaid invoices of every user waiting at the cashier.
    /// </summary>
    public List<IPayableTransaction> Queue { get; } = new();

    /// <summary>
    /// IDs of the sales charged to a client's wallet.
    /// </summary>
    public ICollection<int> ClientWalletSales { get; } = new List<int>();

    public event EventHandler<BusinessTransaction> TransactionAdded;
    public event EventHandler<BusinessTransaction> TransactionRemoved;
    public event EventHandler<TransactionChangedEventArgs> TransactionAltered;
    public event EventHandler<BusinessActivity> ActivityAdded;
    public event EventHandler<BusinessActivity> ActivityRemoved;
    public event EventHandler<BusinessActivity> ActivityAltered;

    public void NotifyTransactionAdded(BusinessTransaction transaction) => TransactionAdded?.Invoke(this, transaction);

    public void NotifyTransactionRemoved(BusinessTransaction transaction) => TransactionRemoved?.Invoke(this, transaction);

    public void NotifyTransactionAltered(BusinessTransaction original, BusinessTransaction newTransaction) =>
        TransactionAltered?.Invoke(this, new TransactionChangedEventArgs(original, newTransaction));
}
