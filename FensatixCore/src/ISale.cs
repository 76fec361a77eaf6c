using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface ISale : IBusinessObject, INotifyPropertyChanged, IInventoryTransaction, IPayableTransaction
    {
        /// <summary>
        /// Status of this sale (reciept or invoice)
        /// </summary>
        InvoiceStatus Status { get; set; }

        /// <summary>
        /// The customer associated with this sale
        /// </summary>
        IClient Customer { get; set; }

        /// <summary>
        /// The date the amount attributed to this transaction should be paid by.
        /// </summary>
        DateTime DueDate { get; set; }
        /// <summary>
        /// AmountPaid is settable, while Profit and CumulativeDiscountAllowed are read-only and
        /// derived.
        /// </summary>
        decimal AmountPaid { get; set; }
        decimal Profit { get; }
        decimal CumulativeDiscountAllowed { get; }

        /// <summary>
        /// Public on the contract so it can be wired to CartItems changes.
        /// </summary>
        void Cartitems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e);
        ISale DeepCopy();
        /// <summary>
        /// Returns the part of the charges that falls to the copayer, as a decimal.
        /// </summary>
        decimal GetCopayerCharges();
    }
}
