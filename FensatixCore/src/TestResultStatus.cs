/*
 * Test result progress; NotStarted is 0 and so the default.
 */
namespace Fensatix.Core;

public enum TestResultStatus
{
    NotStarted, InProgress, Ready
}
