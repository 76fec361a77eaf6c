using Fensatix.Core;

namespace Fensatix.Core.StockTaking;

public interface IDiscrepancyReportItem
{
    /// <summary>
    /// The <see cref="InventoryItem"/> whose <see cref="IStockItem.Quantity"/> is different in <see cref="StockTakingSession.CanonicalStock"/> and in <see cref="StockTakingSession.StockTakingBag"/>.
    /// </summary>
    public Inventory InventoryItem { get; }

    /// <summary>
    /// Counted balance from the stock-taking bag, against which the differences are measured.
    /// </summary>
    public decimal ActualStockBalance { get; }

    /// <summary>
    /// Canonical quantity minus counted quantity; e.g. 10 recorded, 7 counted gives 3.
    /// </summary>
    public decimal DifferenceInQuantity { get; }

    /// <summary>
    /// Quantity difference times cost price; e.g. 3 at 2.50 gives 7.50.
    /// </summary>
    public decimal DifferenceInTotalCost { get; }

    /// <summary>
    /// The difference between (<see cref="IStockItem.Quantity"/>: <see cref="StockTakingSession.CanonicalStock"/> - <see cref="StockTakingSession.StockTakingBag"/>) * <see cref="IStockItem.SellingPrice"/>
    /// </summary>
    public decimal DifferenceInTotalPrice { get; }
}
