using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Xunit;

namespace Fensatix.Tests;

public class StartTests
{
    [Fact]
    public void OnlyTheRightPairOpensASession()
    {
        var initializer = TestDatabase.Start();

        var session = ActivitySession.CurrentSession;
        Assert.Equal(TestDatabase.AdminEmail, session.HostUser.Email);
        Assert.Equal(BusinessLocationSqlRepository.Default.ID, session.Location.ID);
        Assert.True(session.ID > 0);
        Assert.True(Thread.CurrentPrincipal.IsInRole("Super"));

        ActivitySession.SetCurrentSession(null);
        Assert.False(initializer.SignInAsync(TestDatabase.AdminEmail, "Admin#2025").GetAwaiter().GetResult());
        Assert.Null(ActivitySession.CurrentSession);
    }
}
