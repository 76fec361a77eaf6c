/*
 * Models a sellable service with price, cost, unit of sale, group, barcode, expiry and usage
 * tracking, each exposed through change-notifying properties. Quantity on hand starts at 1.
 * Equality and hashing go by ID alone, so copies of the same record compare equal whatever their
 * other fields hold.
 */
namespace Fensatix.Core;
public class Service : NamedBusinessObject, IService, IEquatable<Service>
{
    protected decimal unitPrice, quantityOnHand, unitCost;
    protected string unitOfSale;
    protected string description, barcode;
    protected IBusinessLocation? location;
    /// <summary>
    /// Defaults to 31 December of the year three years after the current one at the time the object
    /// is built.
    /// </summary>
    protected DateTime expiryDate = new(DateTime.Now.Year + 3, 12, 31);
    protected DateTime lastUsed;
    protected int usageIndex;

    public int groupID;
    public string group;

    /// <summary>
    /// Has no field of its own and always equals UnitPrice.
    /// </summary>
    public decimal WholesalePrice => unitPrice;
    public int UsageIndex { get => usageIndex; set => SetProperty(value, ref usageIndex, "UsageIndex"); }
    public DateTime LastUsed { get => lastUsed; set => SetProperty(value, ref lastUsed, "LastUsed"); }
    public IBusinessLocation? Location { get => location; set => SetProperty(value, ref location, "Location"); }
    public decimal UnitPrice { get => unitPrice; set => SetProperty(value, ref unitPrice, "UnitPrice"); }
    public string UnitOfSale { get => unitOfSale; set => SetProperty(value, ref unitOfSale, "UnitOfSale"); }
    public decimal UnitCost { get => unitCost; set => SetProperty(value, ref unitCost, "UnitCost"); }
    public DateTime ExpiryDate { get => expiryDate; set => SetProperty(value, ref expiryDate, "ExpiryDate"); }
    public decimal QuantityOnHand { get => quantityOnHand; set => SetProperty(value, ref quantityOnHand, "QuantityOnHand"); }
    public string Description { get => description; set => SetProperty(value, ref description, "Description"); }
    public string Barcode { get => barcode; set => SetProperty(value, ref barcode, "Barcode"); }
    public string Group { get => group; set => SetProperty(value, ref group, "Group"); }

    public Service(string name, int createdBy, IBusinessLocation? location, decimal unitPrice, string unitOfSale, string group)
    {
        this.name = name;
        this.unitPrice = unitPrice;
        this.unitOfSale = unitOfSale;
        this.associatedUser = createdBy;
        this.location = location;
        this.group = group;
        quantityOnHand = 1;
    }

    public bool RaiseQuantityOnHand(decimal quantityToAdd)
    {
        return true;
    }
    public bool CutQuantityOnHand(decimal quantityToRemove)
    {
        return true;
    }
    public bool Equals(Service? other)
    {
        return other is not null && ID == other.ID;
    }
    public override bool Equals(object? obj)
    {
        return obj is Service other && ID == other.ID;
    }
    public override int GetHashCode()
    {
        return ID.GetHashCode();
    }

    /// <summary>
    /// object.Equals treats two nulls or the same reference as equal and a single null as unequal,
    /// then calls the ID-based override.
    /// </summary>
    public static bool operator ==(Service? left, Service? right) => Equals(left, right);
    public static bool operator !=(Service? left, Service? right) => !Equals(left, right);

    /// <summary>
    /// The clone shares Location and every other reference with the original.
    /// </summary>
    public Service ShallowCopy()
    {
        return (Service)MemberwiseClone();
    }
    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Both format and provider are ignored; the result is always Name.
    /// </summary>
    public string ToString(string? format, System.IFormatProvider? provider)
    {
        return ToString();
    }
}
