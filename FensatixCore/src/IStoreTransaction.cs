/*
 * Adds a read-only SourceDestination string to an inventory business transaction with change
 * notification.
 */
using Fensatix.Core;
using System.ComponentModel;

namespace Fensatix.Core;

public interface IStoreTransaction : IInventoryTransaction, IBusinessTransaction, IBusinessObject, INotifyPropertyChanged
{
    string SourceDestination { get; }
}
