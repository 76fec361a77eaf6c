/*
 * A named value with a nullable ReferenceValue string and a DeepCopy method.
 */
using Fensatix.Core;
using System.ComponentModel;

namespace Fensatix.Core;

public interface ITestParameterValue : INamedBusinessObject, IBusinessObject, INotifyPropertyChanged
{
    public string? ReferenceValue { get; set; }
    ITestParameterValue DeepCopy();
}
