/*
 * Assignable user roles, numbered 1 to 6, so zero matches no role.
 */
namespace Fensatix.Core
{
    public enum AvailableRoles
    {
        Super = 1,
        Admin = 2,
        Sales = 3,
        Cashier = 4,
        Inventory = 5,
        Operations = 6
    }
}
