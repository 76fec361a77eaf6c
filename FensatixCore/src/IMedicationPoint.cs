/*
 * A single scheduled dose time and whether it was served.
 */
using System;

namespace Fensatix.Core
{
    public interface IMedicationPoint
    {
        int ID { get; set; }
        DateTime Time { get; set; }
        bool IsServed { get; set; }
    }
}
