/*
 * Session state, either Open, the default 0, or Closed (1).
 */
namespace Fensatix.Core;

public enum SessionStatus
{
    Open, Closed
}
