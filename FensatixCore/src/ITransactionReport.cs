/*
 * Reports the count, total, profit and the items for transactions of BusinessTransaction or a
 * subclass.
 */
using System.Collections.Generic;

namespace Fensatix.Core;

public interface ITransactionReport<T> where T : BusinessTransaction
{
    int NumberOfTransactions { get; }
    decimal TotalOfTransactions { get;}
    decimal Profit { get; }
    IEnumerable<T> Transactions { get;}
}
