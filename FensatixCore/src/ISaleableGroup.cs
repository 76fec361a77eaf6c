/*
 * Exposes a read-only numeric ID and name for a saleable group.
 */
using Fensatix.Core;

namespace Fensatix.Core;

public interface ISaleableGroup
{
    int ID { get; }
    string Name { get; }
}
