/*
 * Groups discrepancy lines under one stock-take document and totals their cost and sale-value
 * differences on demand.
 */
using System;
using System.Collections.Generic;

namespace Fensatix.Core.StockTaking
{
    // Parent summary class.
    public class StockDiscrepancyReport
    {
        private int id;
        private StockTakeDocument stockTake;
        /// <summary>
        /// Set when the report object is constructed, unless ReportDate is assigned later.
        /// </summary>
        private DateTime reportDate = DateTime.Now;
        private List<IDiscrepancyReportItem> reportItems;

        public StockDiscrepancyReport(StockTakeDocument stock, List<IDiscrepancyReportItem> items)
        {
            this.stockTake = stock;
            // Keeps the caller's list itself, not a copy, so later additions to that list change
            // the totals.
            this.reportItems = items;
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime ReportDate
        {
            get { return reportDate; }
            set { reportDate = value; }
        }

        public StockTakeDocument StockTake
        {
            get { return stockTake; }
        }

        public List<IDiscrepancyReportItem> ReportItems
        {
            get { return reportItems; }
        }

        public decimal NetDifferenceCost
        {
            get
            {
                // Recomputed on every read; an empty list gives 0. Example: cost differences of
                // -10 and +4 sum to -6.
                decimal sum = 0m;
                foreach (var item in reportItems)
                    sum += item.DifferenceInTotalCost;
                return sum;
            }
        }

        public decimal NetDifferenceSale
        {
            get
            {
                // Same pass as NetDifferenceCost, but over the price differences.
                decimal sum = 0m;
                foreach (var item in reportItems)
                    sum += item.DifferenceInTotalPrice;
                return sum;
            }
        }
    }
}
