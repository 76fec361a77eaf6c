/*
 * Describes a named, inactivatable person with settable opening and current balances and a
 * ShallowCopy.
 */
using System.ComponentModel;
using Fensatix.Core;

namespace Fensatix.Core;

public interface ISupplier : IBusinessObject, INotifyPropertyChanged, INamedBusinessObject, IPerson, IInactivate
{
    decimal OpeningBalance { get; set; }
    decimal CurrentBalance { get; set; }
    ISupplier ShallowCopy();
}
