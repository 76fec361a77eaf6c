/*
 * An application user combines principal identity, person details, inactivation and equality, and
 * exposes location IDs alongside the locations themselves.
 */
using System.Collections.Generic;

namespace Fensatix.Core
{
    public interface IApplicationUser : IBusinessObject, INamedBusinessObject, System.Security.Principal.IPrincipal, IPerson, IInactivate, System.IEquatable<IApplicationUser>
    {
        List<int> LocationIDs { get; }
        List<BusinessLocation> GetLocations();
    }
}
