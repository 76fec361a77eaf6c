/*
 * Base for people: it stores a first name, optional other names and contact details, and records
 * the creating user in the inherited associatedUser field. The display name is computed from the
 * two name parts instead of the inherited name field, and both ToString overloads return it.
 * Equality and hashing use the ID only.
 */
namespace Fensatix.Core
{
    public abstract class Person : NamedBusinessObject, IPerson, IFormattable, IEquatable<Person?>
    {
        protected string firstName;
        protected string? otherNames;
        protected string? address;
        protected string? phone;
        protected string? email;
        protected string? country;
        protected string? city;

        /// <summary>
        /// createdby defaults to 0 when omitted.
        /// </summary>
        public Person(string firstName, int createdby = default)
        {
            this.firstName = firstName;
            associatedUser = createdby;
        }

        public string FirstName { get => firstName;set=> SetProperty(value, ref firstName); }

        public string? OtherNames { get => otherNames;set=> SetProperty(value, ref otherNames); }

        public string? Address { get=>address; set=> SetProperty(value, ref address); }

        public string? Country { get => country; set => SetProperty(value, ref country); }

        public string? City
        {get=>city;set=>SetProperty(value, ref city);}

        public string? Phone
        {get=>phone;set=>SetProperty(value, ref phone);}
        public string? Email { get => email; set => SetProperty(value, ref email); }

        /// <summary>
        /// Only the getter is overridden, so the inherited setter still writes the base name field,
        /// which this getter never reads. For example, FirstName "Ada" with OtherNames null joins
        /// to "Ada " and trims to "Ada".
        /// </summary>
        public override string? Name
        {
            get => (FirstName + " " + OtherNames).Trim();
        }

        public override string ToString()
        {
            return Name;
        }

        public string ToString(string? format, IFormatProvider? formatProvider)
        {
            return ToString();
        }

        public bool Equals(Person? other)
        {
            return other is not null && other.ID == ID;
        }

        public override bool Equals(object? obj)
        {
            // Accepts any Person subtype, so two different Person subclasses with the same ID
            // compare equal.
            return obj is Person other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
