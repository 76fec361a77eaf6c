/*
 * Adds a name, an inactive flag and a creation time to business objects, and ToString returns the
 * name. Identity rests on the base id: two instances are equal only when their runtime types match
 * exactly and their ids match, and the hash comes from the id alone, so equal objects always hash
 * alike.
 */
namespace Fensatix.Core
{
    public abstract class NamedBusinessObject : BusinessObject, INamedBusinessObject, IEquatable<NamedBusinessObject?>, IInactivate
    {
        protected string name = string.Empty;
        protected bool isInactive;
        public virtual string Name { get => name; set=> SetProperty(value, ref name); }
        public bool IsInactive { get=> isInactive; set=> SetProperty(value, ref isInactive); }
        /// <summary>
        /// Active is the inverse view of isInactive, so setting Active to true stores false in that
        /// field.
        /// </summary>
        public bool Active
        {
            get => !isInactive;
            set => SetProperty(!value, ref isInactive);
        }
        public DateTime CreatedOn => created;

        public async Task ActivateAsync(string queryString)
        {
        }

        public async Task InActivateAsync(string queryString)
        {
           
        }

        public override string? ToString()
        {
            return Name;
        }

        public bool Equals(NamedBusinessObject? other)
        {
            return other is not null && GetType()==other.GetType() && other.id == id;
        }

        public override bool Equals(object? obj)
        {
            return obj is NamedBusinessObject other && Equals(other);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
