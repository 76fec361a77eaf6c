/*
 * Tests for session start: the seeded administrator's session and Super role, a refused sign-in,
 * and settings that a fresh load reads back.
 */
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
        // This password differs from TestDatabase.AdminPassword, so sign-in fails and no session
        // is set.
        Assert.False(initializer.SignInAsync(TestDatabase.AdminEmail, "Admin#2025").GetAwaiter().GetResult());
        Assert.Null(ActivitySession.CurrentSession);
    }

    [Fact]
    public void SavedSettingsComeBackWhenTheyAreLoadedAgain()
    {
        var initializer = TestDatabase.Start();
        var settings = FensatixSettings.Default;
        settings.EnableInterAccountTransferByCashier = false;
        settings.DefaultCustomer = 5;
        Ui.Assert(settings.SaveAsync().GetAwaiter().GetResult());
        // The values are changed in memory after saving, so the reload must overwrite them with
        // the stored false and 5.
        settings.EnableInterAccountTransferByCashier = true;
        settings.DefaultCustomer = 1;

        initializer.LoadDataAsync().GetAwaiter().GetResult();

        Assert.False(settings.EnableInterAccountTransferByCashier);
        Assert.Equal(5, settings.DefaultCustomer);
    }
}
