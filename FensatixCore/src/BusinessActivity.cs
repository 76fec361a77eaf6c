namespace Fensatix.Core;

/// <summary>
/// Something a user did in a session that is not a transaction. The session's activity events
/// carry it; nothing raises them yet.
/// </summary>
public class BusinessActivity
{
}
