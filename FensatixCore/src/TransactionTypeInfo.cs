/*
 * Names a transaction kind three ways; the constructor stores its third argument as Prefix, e.g.
 * "PAY", and ToString shows only the short name.
 */
namespace Fensatix.Core
{
    public class TransactionTypeInfo
    {
        public string FullyQualifiedName { get; set; }
        public string Prefix { get; set; }
        public string ShortName { get; set; }

        public TransactionTypeInfo(string typeName, string shortName, string abbreviation)
        {
            FullyQualifiedName = typeName;
            Prefix = abbreviation;
            ShortName = shortName;
        }

        public override string ToString()
        {
            return ShortName;
        }
    }
}
