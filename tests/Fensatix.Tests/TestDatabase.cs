using Fensatix.Core;
using FensatixUI.NonUI_Classes;
using Xunit;

// The tests share the repositories' static caches, so they run one at a time.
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

    private static readonly string Root = Path.Combine(Path.GetTempPath(), "fensatix-tests-" + Guid.NewGuid().ToString("N"));
    private static int count;

    /// <summary>
    /// The database lives under the working folder and the local caches under ApplicationData.
    /// Each test gets new ones, so nothing a previous test left open or behind is seen.
    /// </summary>
    public static SessionInitializer Start()
    {
        string folder = Path.Combine(Root, (++count).ToString());
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        foreach (var cache in new[] { "Galrirex Worxpace", "Galrirex Dranerel", "Example Vendor Workspace" })
            Directory.CreateDirectory(Path.Combine(folder, cache));
        ActivitySession.SetCurrentSession(null);
        // A services refresh that finds none keeps what it held, so an earlier test's would stay listed.
        Fensatix.DataAccess.Inventory.ServiceSqlRepository.All.Clear();
        Fensatix.DataAccess.Inventory.ServiceSqlRepository.AllById.Clear();
        Thread.CurrentPrincipal = null;

        var initializer = new SessionInitializer();
        initializer.LoadDataAsync().GetAwaiter().GetResult();
        Assert.True(initializer.SignInAsync(AdminEmail, AdminPassword).GetAwaiter().GetResult());
        return initializer;
    }

    /// <summary>
    /// Runs SQL on the program's database and returns the first column of the first row: for what
    /// no screen sets (a past created date) and what no repository reads (a backup table's rows).
    /// </summary>
    public static object Sql(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new Microsoft.Data.SqlClient.SqlConnection(FensatixSettings.ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }
}
