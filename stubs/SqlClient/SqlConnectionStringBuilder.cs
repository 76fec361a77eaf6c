// Stand-in for SQL Server's client: runs the program's T-SQL on SQLite (see SqlConnection.cs).
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// Builds and reads SQL Server style connection strings. Only DataSource (a folder holding the
/// database files) and InitialCatalog (the database file's name) matter to the stand-in; the other
/// keys are kept so the string reads as it would for SQL Server.
/// </summary>
public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
{
    public SqlConnectionStringBuilder() { }
    public SqlConnectionStringBuilder(string connectionString) => ConnectionString = connectionString;
    public string DataSource { get => Get("Data Source", "Server", "Address"); set => this["Data Source"] = value; }
    public string InitialCatalog { get => Get("Initial Catalog", "Database"); set => this["Initial Catalog"] = value; }
    public bool IntegratedSecurity { get => IsTrue(Get("Integrated Security", "Trusted_Connection")); set => this["Integrated Security"] = value; }

    public SqlConnectionEncryptOption Encrypt
    {
        get => IsTrue(Get("Encrypt")) || Get("Encrypt").Equals("Mandatory", StringComparison.OrdinalIgnoreCase) ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional;
        set => this["Encrypt"] = value.ToString();
    }

    public bool TrustServerCertificate { get => IsTrue(Get("TrustServerCertificate")); set => this["TrustServerCertificate"] = value; }
    public string UserID { get => Get("User ID", "UID"); set => this["User ID"] = value; }
    public string Password { get => Get("Password", "PWD"); set => this["Password"] = value; }

    private string Get(params string[] keys)
    {
        foreach (var key in keys)
        {
            if (TryGetValue(key, out var value) && value != null) return value.ToString();
        }
        return "";
    }

    private static bool IsTrue(string value) =>
        value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("sspi", StringComparison.OrdinalIgnoreCase);
}

/// <summary>The Encrypt setting of a connection string; the stand-in does not encrypt anything.</summary>
public sealed class SqlConnectionEncryptOption
{
    private readonly string name;
    private SqlConnectionEncryptOption(string name) => this.name = name;
    public static SqlConnectionEncryptOption Mandatory { get; } = new("True");
    public static SqlConnectionEncryptOption Optional { get; } = new("False");
    public override string ToString() => name;
}
