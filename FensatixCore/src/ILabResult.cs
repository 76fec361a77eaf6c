/*
 * A stored lab result linking a request to its result items.
 */
using System.Collections.Generic;

namespace Fensatix.Core
{
    public interface ILabResult : IBusinessObject
    {
        ILabRequest LabRequest { get; set; }
        List<ILabResultItem> Results { get; }
    }
}
