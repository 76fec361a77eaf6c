/*
 * Holds a sale that is set to repeat, with counters for its frequency and progress; a new instance
 * is active, and TotalNumber starts at -1 until set.
 */
namespace Fensatix.Core
{
    public class RecurringSale : BusinessObject
    {
        public ISale Sale { get; set; }
        public int Frequency { get; set; }
        public int CurrentNumber { get; set; }
        public int CycleTrackCount { get; set; }
        public int TotalNumber { get; set; } = -1;
        public bool IsActive { get; set; }

        public RecurringSale(ISale sale, int createdBy)
        {
            Sale = sale;
            associatedUser = createdBy;
            IsActive = true;
        }
    }
}
