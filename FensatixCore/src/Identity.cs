/*
 * Implements the .NET IIdentity contract with a name, authentication type and authenticated flag,
 * each set once by the constructor and read-only afterwards.
 */
using System.Security.Principal;

namespace Fensatix.Core;

/// <summary>
/// The identity of a signed-in application user.
/// </summary>
public class Identity : IIdentity
{
    public Identity(string name, string authenticationType, bool isAuthenticated)
    {
        Name = name;
        AuthenticationType = authenticationType;
        IsAuthenticated = isAuthenticated;
    }

    public string Name { get; }
    public string AuthenticationType { get; }
    /// <summary>
    /// The flag is stored exactly as passed; nothing here checks it against the name or
    /// authentication type.
    /// </summary>
    public bool IsAuthenticated { get; }
}
