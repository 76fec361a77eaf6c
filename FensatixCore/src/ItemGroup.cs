/*
 * Describes a named item group that may sit under a parent group, with equality, hashing and the
 * == operators all based on ID alone.
 */
namespace Fensatix.Core
{
    public class ItemGroup : NamedBusinessObject, ISaleableGroup
    {
        // fields 
        ItemGroup parentGroup;
        int parentGroupID;

        // properties
        public ItemGroup ParentGroup
        { 
            get => parentGroup;
            set => SetProperty(value, ref parentGroup, nameof(ParentGroup));  
        }

        public ItemGroup(string groupName, int createdBy, int _parentGroupID = 0, ItemGroup _parentGroup = null)
        {
            name = groupName;
            associatedUser = createdBy;
            // The parent's ID is kept separately from the parent object, which defaults to null.
            parentGroupID = _parentGroupID;
            parentGroup = _parentGroup;
        }

        public bool Equals(ItemGroup other)
        {
            if(other is not null) 
                return ID == other.ID;
            return false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ItemGroup;
            if (other is not null)
                return ID == other.ID;
            return false;
        }

        public override int GetHashCode() => ID.GetHashCode();

        /// <summary>
        /// Uses object.Equals, which treats two nulls as equal and otherwise calls the override
        /// above.
        /// </summary>
        public static bool operator ==(ItemGroup? left, ItemGroup? right) => Equals(left, right);

        public static bool operator !=(ItemGroup? left, ItemGroup? right) => !Equals(left, right);

        public ItemGroup ShallowCopy()
        {
            return (ItemGroup)MemberwiseClone();
        }

        public ItemGroup DeepCopy()
        {
            var other = (ItemGroup)MemberwiseClone();
            // Only one level is copied: the new parent is a shallow copy, so its own parent is
            // still shared with the source.
            other.ParentGroup = ParentGroup?.ShallowCopy();
            return other;
        }
    }
}
