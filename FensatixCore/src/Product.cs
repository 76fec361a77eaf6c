/*
 * Describes a stock item: its name, group, barcode, opening balance, default markup and three
 * reorder thresholds. The constructor sets the name, the creating user and the group, and every
 * wrapped setter goes through the inherited SetProperty. Equality, hashing and the == and !=
 * operators all rest on the ID, and ShallowCopy returns a field-by-field copy.
 */
namespace Fensatix.Core
{
    public class Product : NamedBusinessObject, IProduct, IEquatable<Product?>
    {
        protected decimal openingBalance;
        /// <summary>
        /// Default thresholds for a new product: reorder at 10, restock to 20, emergency order at
        /// 2.
        /// </summary>
        protected int orderLevel = 10;
        protected int optimumQuantity = 20;
        protected int emergencyOrderLevel = 2;
        private string? group;
        /// <summary>
        /// groupID is a public field, so changing it goes through no setter.
        /// </summary>
        public int groupID;
        private decimal defaultMarkUpPercent;
        private string? barcode;

        public Product(string productName, int createdBy, string group, int openingBal = 0)
        {
            name = productName;
            associatedUser = createdBy;
            openingBalance = openingBal;
            this.group = group;
        }

        public int OrderLevel
        {
            get => orderLevel;
            set => SetProperty(value, ref orderLevel);
        }
        public int OptimumQuantity
        {
            get => optimumQuantity;
            set => SetProperty(value, ref optimumQuantity);
        }
        public int EmergencyOrderLevel
        {
            get => emergencyOrderLevel;
            set => SetProperty(value, ref emergencyOrderLevel);
        }
        /// <summary>
        /// Set only through the constructor argument, which is a whole number widened to decimal.
        /// </summary>
        public decimal OpeningBalance
        {
            get => openingBalance;
            private set => SetProperty(value,ref openingBalance);
        }

        public decimal DefaultMarkUpPercent { get => defaultMarkUpPercent; 
            set => SetProperty(value, ref defaultMarkUpPercent);
        }

        public string? Barcode { get => barcode; set => SetProperty(value, ref barcode); }

        public string? Group
        {
            get=>group;set=> SetProperty(value, ref group);
        }
        public bool Equals(Product? other)
        {
            return other is not null && this.ID == other.ID;
        }

        /// <summary>
        /// Checks only that obj is a Product, not its exact runtime type, so subclasses with the
        /// same ID compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is Product other && this.ID == other.ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        /// <summary>
        /// object.Equals returns true when both sides are null and false when only one side is, and
        /// otherwise compares the IDs through Equals.
        /// </summary>
        public static bool operator ==(Product left, Product right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(Product left, Product right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// MemberwiseClone copies the field values, so reference-type fields in the copy point to
        /// the same objects as the original.
        /// </summary>
        public IProduct ShallowCopy()
        {
            return (Product)this.MemberwiseClone();
        }
    }

   
}
