/*
 * A lab investigation offered as a service, with an observable list of test parameters.
 */
using System;
using System.Collections.ObjectModel;

namespace Fensatix.Core
{
    public interface IMedLabInvestigation : IService, IEquatable<IMedLabInvestigation>
    {
        ObservableCollection<ITestParameter> TestParameters { get; set; }
    }
}
