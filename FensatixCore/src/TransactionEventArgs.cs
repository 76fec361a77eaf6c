/*
 * Event data that hands a single transaction to handlers through a read-only property set once at
 * construction.
 */
using System;

namespace Fensatix.Core
{
    public class TransactionEventArgs:EventArgs
    {
        private readonly IBusinessTransaction transaction;

        public TransactionEventArgs(IBusinessTransaction transaction)
        {
            this.transaction = transaction;

        }

        public IBusinessTransaction Transaction { get => transaction; }
    }
}
