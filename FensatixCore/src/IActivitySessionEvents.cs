/*
 * Declares the events a session raises as transactions or activities are added, removed or
 * altered; transaction edits carry TransactionChangedEventArgs, while the other five events pass
 * the affected transaction or activity itself.
 */
using System;

namespace Fensatix.Core
{
    public interface IActivitySessionEvents
    {
        /// <summary>
        /// Adding
        /// </summary>
        event EventHandler<BusinessTransaction> TransactionAdded;

        /// <summary>
        /// Removing
        /// </summary>
        event EventHandler<BusinessTransaction> TransactionRemoved;

        /// <summary>
        /// Editing
        /// </summary>
        event EventHandler<TransactionChangedEventArgs> TransactionAltered;

        event EventHandler<BusinessActivity> ActivityAdded;

        event EventHandler<BusinessActivity> ActivityRemoved;

        event EventHandler<BusinessActivity> ActivityAltered;
    }
}
