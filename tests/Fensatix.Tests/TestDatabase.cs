using System.Runtime.CompilerServices;
using Fensatix.Core;
using FensatixUI.NonUI_Classes;
using Xunit;

// The tests share one database file and the repositories' static caches, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fensatix.Tests;

/// <summary>
/// Each test starts from the program's own start: a fresh database built from the schema, empty
/// local caches, the data loaded and the seeded administrator signed in.
/// </summary>
internal static class TestDatabase
{
    public const string AdminEmail = "admin@fensatix.local";
    public const string AdminPassword = "Admin#2026";

    private static readonly string Home = Path.Combine(Path.GetTempPath(), "fensatix-tests-" + Environment.UserName);

    /// <summary>
    /// The database lives in the working folder and the local caches under ApplicationData, so
    /// both are pointed at places of the tests' own before anything runs.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
    }

    public static SessionInitializer Start()
    {
        // Pooled SQLite connections would keep the deleted files open.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        if (Directory.Exists("data"))
            Directory.Delete("data", true);
        if (Directory.Exists(Home))
            foreach (var file in Directory.GetFiles(Home, "*.db", SearchOption.AllDirectories))
                File.Delete(file);
        ActivitySession.SetCurrentSession(null);
        Thread.CurrentPrincipal = null;

        var initializer = new SessionInitializer();
        initializer.LoadDataAsync().GetAwaiter().GetResult();
        Assert.True(initializer.SignInAsync(AdminEmail, AdminPassword).GetAwaiter().GetResult());
        return initializer;
    }
}
