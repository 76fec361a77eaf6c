namespace Fensatix.Core
{
    /// <summary>
    /// Declares ID, TypeName and Party again, although they are already on IBusinessTransaction.
    /// </summary>
    public interface IPayableTransaction : IInventoryTransaction, IBusinessTransaction, IBusinessObject
    {
        /// <summary>
        /// The unique transactionID
        /// </summary>
        int ID { get; set; }

        string TypeName { get; }

        /// <summary>
        /// The business party associated with this transaction
        /// </summary>
        INamedBusinessObject Party { get; }

        /// <summary>
        /// Read-only, so it is derived by the implementation.
        /// </summary>
        decimal Balance { get; }
    }
}
