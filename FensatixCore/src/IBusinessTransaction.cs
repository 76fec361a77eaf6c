namespace Fensatix.Core
{
    /// <summary>
    /// Party is typed only as INamedBusinessObject, so callers get nothing more than its Name.
    /// </summary>
    public interface IBusinessTransaction : IBusinessObject
    {
        /// <summary>
        /// The customer associated with this transaction
        /// </summary>
        INamedBusinessObject Party { get; }

        /// <summary>
        /// The date this transaction took place
        /// </summary>
        System.DateTime TransactionDate { get; set; }

        /// <summary>
        /// The total amount for this transaction
        /// </summary>
        decimal TotalAmount { get; set; }

        /// <summary>
        /// Information about this transaction type
        /// </summary>
        TransactionTypeInfo TypeInfo { get; }

        /// <summary>
        /// The transaction type name
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// True if the invoice for this transaction is pending payment
        /// </summary>
        bool IsPending { get; }

        /// <summary>
        /// The location where this transaction took place
        /// </summary>
        IBusinessLocation Location { get; }

        /// <summary>
        /// If the transaction is receipt, it can be Completed, Active If the transaction is invoice, it can be
        /// Completed, Pending, Shelved, OverDue, Proforma
        /// </summary>
        string TransactionStatus { get; }
    }
}
