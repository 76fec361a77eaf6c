/*
 * Lifecycle states of an activity: not started, running, paused, finished.
 */
namespace Fensatix.Core
{
    public enum ActivityStatus
    {
        NotStarted,
        Running,
        Paused,
        Finished
    }
}
