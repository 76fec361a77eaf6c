/*
 * Kinds of business entity, numbered implicitly 0 to 19 in declaration order, so inserting or
 * reordering members changes the numbers they map to.
 */
namespace Fensatix.Core
{
    public enum EntityType
    {
        CashAccount,
        Customer,
        Designation,
        ExpenseItem,
        InventoryGroup,
        Product,
        Inventory,
        InventoryTransfer,
        Payment,
        Purchase,
        Receipt,
        ReturnsIn,
        ReturnsOut,
        Sale,
        Session,
        Shelf,
        Supplier,
        User,
        WriteOff,
        CashTransfer
    }
}
