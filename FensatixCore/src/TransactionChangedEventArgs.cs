/*
 * Carries the transaction before and after a change so handlers can compare the old one with the
 * new.
 */
using System;

namespace Fensatix.Core
{
    public class TransactionChangedEventArgs : EventArgs
    {
        public BusinessTransaction OldTransaction { get; }
        public BusinessTransaction NewTransaction { get; }

        public TransactionChangedEventArgs(BusinessTransaction oldTx, BusinessTransaction newTx)
        {
            OldTransaction = oldTx;
            NewTransaction = newTx;
        }
    }
}
