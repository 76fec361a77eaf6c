/*
 * A person who signs in and acts as an IPrincipal. SetIdentity and SetUserRoles load it, then
 * IsInRole answers from the loaded role list, which SetUserRoles replaces wholesale and
 * AddUserRole extends one name at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Fensatix.Core;

/// <summary>
/// A person who signs in. As the thread's principal it answers role checks from the roles loaded
/// with it; role names compare case-insensitively.
/// </summary>
public class ApplicationUser : Person, IApplicationUser
{
    private IIdentity identity;
    private readonly List<string> roles = new();

    public ApplicationUser(string firstName, string email, string? otherNames = null, int createdBy = 0) : base(firstName, createdBy)
    {
        this.email = email;
        this.otherNames = otherNames;
    }

    public List<int> LocationIDs { get; } = new();

    public IIdentity Identity => identity;

    public void SetIdentity(Identity identity)
    {
        this.identity = identity;
    }

    public void SetUserRoles(string[] userRoles)
    {
        roles.Clear();
        roles.AddRange(userRoles);
    }

    public void AddUserRole(string? role)
    {
        // A null is ignored, and so is a name already held in any letter case: with "admin"
        // loaded, adding "Admin" changes nothing.
        if (role is not null && !IsInRole(role))
            roles.Add(role);
    }

    public bool IsInRole(string role)
    {
        return roles.Any(x => string.Equals(x, role, StringComparison.OrdinalIgnoreCase));
    }

    public List<BusinessLocation> GetLocations()
    {
        throw new NotImplementedException();
    }

    public bool Equals(IApplicationUser? other)
    {
        // Users are equal by ID alone; names, email and roles are not compared.
        return other is not null && other.ID == ID;
    }
}
