/*
 * Anything exposing a read-only display name, shared by most business types.
 */
namespace Fensatix.Core
{
    public interface INamedBusinessObject
    {
        string Name { get; }
    }
}
