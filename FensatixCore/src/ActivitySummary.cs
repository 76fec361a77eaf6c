using System;
using System.Collections.Generic;

namespace Fensatix.Core;

/// <summary>
/// The transactions of a period, StartTime to EndTime, newest first. An ActivitySession is the
/// summary of one user's open session.
/// </summary>
public class ActivitySummary
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public List<BusinessTransaction> TransactionHistory { get; } = new();
}
