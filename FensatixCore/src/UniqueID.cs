/*
 * Pairs a value with a label describing it; ToString joins them as "Description: Value".
 */
namespace Fensatix.Core
{
    public class UniqueID
    {
        public string Description { get; set; }
        public string Value { get; set; }

        public UniqueID(string description, string value)
        {
            this.Description = description;
            this.Value = value;
        }

        public override string ToString()
        {
            return this.Description + ": " + this.Value;
        }
    }
}
