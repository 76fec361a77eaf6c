namespace Fensatix.Core
{
    /// <summary>
    /// A product e.g. an injectable drug that might be stocked in inventory.
    /// </summary>
    public interface IProduct : IBusinessObject, INamedBusinessObject, IInactivate
    {

        /// <summary>
        /// A threshold volume for the product. Ideally, Stores should be noftified when the quantity in this or any other location is less that, or equal to this value.
        /// </summary>
        int OrderLevel { get; set; }

        /// <summary>
        /// Optimum quantity per location.
        /// </summary>
        int OptimumQuantity { get; set; }

        /// <summary>
        /// An emergency order level for this product.
        /// </summary>
        int EmergencyOrderLevel { get; set; }

        /// <summary>
        /// The name of the group this product belongs to.
        /// </summary>
        string Group { get; set; }

        /// <summary>
        /// Opening balance for the product
        /// </summary>
        decimal OpeningBalance { get; }

        /// <summary>
        /// For retail, show margin
        /// </summary>
        decimal DefaultMarkUpPercent { get; set; }

        /// <summary>
        /// An auxiliary barcode for this product. This typically comes from the supplier.
        /// </summary>
        string Barcode { get; set; }

        /// <summary>
        /// Returns a copy of the product. The three stock levels are whole numbers, while
        /// OpeningBalance is a read-only decimal.
        /// </summary>
        IProduct ShallowCopy();
    }
}
