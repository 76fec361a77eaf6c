namespace Fensatix.Core
{
    /// <summary>
    /// Both balances are settable, and this contract does not derive CurrentBalance from
    /// OpeningBalance.
    /// </summary>
    public interface IBusinessAccount : INamedBusinessObject
    {
        /// <summary>
        /// The unique identifier of this account
        /// </summary>
        string AccountNumber { get; set; }

        /// <summary>
        /// The initial balance of this account
        /// </summary>
        decimal OpeningBalance { get; set; }

        /// <summary>
        /// The current balance of this account
        /// </summary>
        decimal CurrentBalance { get; set; }
    }
}
