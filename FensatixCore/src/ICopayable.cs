/*
 * A read-only view of something a copayer can cover: ID, name, unit price.
 */
namespace Fensatix.Core
{
    public interface ICopayable
    {
        int ID { get; }
        string Name { get; }
        decimal UnitPrice { get; }
    }
}
