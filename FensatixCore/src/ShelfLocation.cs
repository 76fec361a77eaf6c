/*
 * Models a named shelf that can sit under a parent shelf, given as an ID, an object or both. The
 * ID is only stored, while the object is exposed through ParentShelf. Equality and hashing go by
 * ID only.
 */
using System.Dynamic;

namespace Fensatix.Core;
public class ShelfLocation : NamedBusinessObject, IEquatable<ShelfLocation>
{
    private ShelfLocation? parentShelf;
    private int parentShelfID;

    public ShelfLocation? ParentShelf { get => parentShelf; set => SetProperty(value, ref parentShelf, "ParentShelf"); }

    public ShelfLocation(string shelfName, int user, int _parentShelfID = 0, ShelfLocation? _parentShelf = null)
    {
        name = shelfName;
        associatedUser = user;
        parentShelfID = _parentShelfID;
        parentShelf = _parentShelf;
    }
    public bool Equals(ShelfLocation? other)
    {
        return other is not null && ID == other.ID;
    }
    public override bool Equals(object? obj)
    {
        return obj is ShelfLocation other && ID == other.ID;
    }
    public override int GetHashCode()
    {
        return ID.GetHashCode();
    }

    public static bool operator ==(ShelfLocation? left, ShelfLocation? right) => Equals(left, right);
    public static bool operator !=(ShelfLocation? left, ShelfLocation? right) => !Equals(left, right);

    /// <summary>
    /// Both copy methods return a memberwise clone, so the copy and the original point to the same
    /// parent shelf object.
    /// </summary>
    public ShelfLocation ShallowCopy()
    {
        return (ShelfLocation)MemberwiseClone();
    }
    public ShelfLocation DeepCopy()
    {
        return (ShelfLocation)MemberwiseClone();
    }
}
