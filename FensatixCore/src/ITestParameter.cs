/*
 * A named test parameter with a description, an observable and replaceable Values collection,
 * equality and DeepCopy.
 */
using Fensatix.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Fensatix.Core;

public interface ITestParameter : INamedBusinessObject, IBusinessObject, INotifyPropertyChanged, IEquatable<ITestParameter>
{
    ObservableCollection<ITestParameterValue> Values { get; set; }
    string Description { get; set; }

    ITestParameter DeepCopy();
}
