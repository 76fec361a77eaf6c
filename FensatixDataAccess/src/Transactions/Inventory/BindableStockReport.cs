/*
 * Flattens a StockDiscrepancyReport into plain properties, taking the date and supervisor from its
 * stock take and rounding the net differences to whole numbers.
 */
using System;
using Fensatix.Core.StockTaking;

namespace Fensatix.DataAccess.Transactions.Inventory
{
    public class BindableStockReport
    {
        public int ID { get; set; }
        public DateTime StockDate { get; set; }
        public string Supervisor { get; set; }
        public int CostDifference { get; set; }
        public int PriceDifference { get; set; }

        public BindableStockReport(StockDiscrepancyReport doc)
        {
            this.ID = doc.ID;
            this.StockDate = doc.StockTake.StockDate;
            // Math.Round rounds halves to even before the cast, so 12.5 becomes 12 and 13.5
            // becomes 14.
            this.CostDifference = (int)Math.Round(doc.NetDifferenceCost);
            this.PriceDifference = (int)Math.Round(doc.NetDifferenceSale);
            this.Supervisor = doc.StockTake.CreatedBy.Name;
        }
    }
}
