/*
 * Stores stock discrepancy reports as a header row in stockdiscrepancyreport plus line rows in
 * stockdiscrepancyreportline linked by reportid. GenerateNewReportAsync builds an unsaved report
 * from a stock take's lines whose counted quantity differs from the quantity on hand. SaveAsync
 * inserts the header, takes the generated ID and date back, then inserts one line per item.
 * UpdateAsync rewrites the header and replaces all lines, and DeleteAsync removes lines then
 * header, each of the three writes inside one transaction. RetrieveAsync and Load_ReportsAsync
 * rebuild reports from the header, the stock take and items supplied by another repository.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Fensatix.Core;
using Fensatix.Core.StockTaking;
using Fensatix.DataAccess.Inventory;

namespace Fensatix.DataAccess.Transactions.Inventory
{
    /// <summary>
    /// Mixes static members (RetrieveAsync, GenerateNewReportAsync, Load_ReportsAsync) with
    /// instance members for the writes, so saving, updating or deleting needs an instance.
    /// </summary>
    public class StockDiscrepancyReportSqlRepository
    {
        /// <summary>
        /// Get the reportdata for a specific report
        /// </summary>
        /// <param name="reportId">The report you want to retrieve</param>
        /// <param name="items">The items in the report(List of discrepancy items)</param>
        public static async Task<StockDiscrepancyReport?> RetrieveAsync(int reportId,
                                                                        List<IDiscrepancyReportItem> items)
        {
            await using (SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await newcon.OpenAsync();
                await using(SqlCommand command = newcon.CreateCommand())
                {
                    // These defaults are kept if no row matches reportId: the stock take lookup
                    // then runs with ID 0 and the date stays the current time.
                    int stockTakeID = 0;
                    DateTime reportDate = DateTime.Now;
                    command.CommandText = "select reportdate, stocktakeid, netcostdifference, netpricedifference from stockdiscrepancyreport where id = @id";
                    command.Parameters.AddWithValue("@id", reportId);
                    await using(SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        // If several rows came back, the last one's values would be kept.
                        while (await reader.ReadAsync())
                        {
                            reportDate = reader.GetDateTime(0);
                            stockTakeID = reader.GetInt32(1);
                        }
                        // The stock take is looked up by the ID read above; when that lookup
                        // returns null, so does this method.
                        var doc = await StockTakeDocumentSqlRepository.RetrieveAsync(stockTakeID);
                        if (doc == null)
                        {
                            return null;
                        }
                        // The items are taken as given from the caller (Load_ReportsAsync supplies
                        // them from DiscrepancyReportItemSqlRepository), not read from the report
                        // lines here.
                        StockDiscrepancyReport report = new StockDiscrepancyReport(doc, items)
                        { ReportDate = reportDate, ID = reportId };
                        await reader.CloseAsync();
                        return report;
                    }
                }
            }
        }

        /// <summary>
        /// Delete a stock discrepancy report
        /// </summary>
        /// <param name="report">The report you want to delete</param>
        public async Task<FensatixResponse> DeleteAsync(StockDiscrepancyReport report)
        {
            await using (SqlConnection newcon = new(FensatixSettings.ConnectionString))
            {
                await using(SqlCommand command = newcon.CreateCommand())
                {
                    await newcon.OpenAsync();
                    // Both deletes share one transaction, so nothing is committed unless both
                    // statements finish.
                    var transaction = newcon.BeginTransaction();
                    command.Transaction = transaction;
                    command.Parameters.AddWithValue("@id", report.ID);
                    // Lines go first so no stockdiscrepancyreportline row is left pointing at a
                    // report id that no longer exists.
                    command.CommandText = "delete from stockdiscrepancyreportline where reportid = @id";
                    await command.ExecuteNonQueryAsync();
                    command.CommandText = "delete from stockdiscrepancyreport where id = @id";
                    await command.ExecuteNonQueryAsync();
                    await transaction.CommitAsync();
                    return FensatixResponse.Success;
                }
            }
        }

        /// <summary>
        /// Update an existing stock discrepancy rerport
        /// </summary>
        /// <param name="report">The report you want to update</param>
        public async Task<FensatixResponse> UpdateAsync(StockDiscrepancyReport report)
        {
            await using (SqlConnection newcon = new(FensatixSettings.ConnectionString))
            {
                await using(SqlCommand command = newcon.CreateCommand())
                {
                    await newcon.OpenAsync();
                    var transaction = newcon.BeginTransaction();
                    command.Transaction = transaction;
                    // The @id parameter set here is reused by the header update, the line delete
                    // and every line insert below.
                    command.Parameters.AddWithValue("@id", report.ID);
                    command.Parameters.AddWithValue("@stocktakeid", report.StockTake.ID);
                    command.Parameters.AddWithValue("@netcostdifference", report.NetDifferenceCost);
                    command.Parameters.AddWithValue("@netpricedifference", report.NetDifferenceSale);
                    command.CommandText = @"update stockdiscrepancyreport set stocktakeid = @stocktakeid, netcostdifference = @netcostdifference, netpricedifference = @netpricedifference
where id = @id";
                    await command.ExecuteNonQueryAsync();
                    // Existing lines are removed and the current ReportItems written afresh, so
                    // the stored lines end up matching the in-memory list, removals included.
                    command.CommandText = "delete from stockdiscrepancyreportline where reportid = @id";
                    await command.ExecuteNonQueryAsync();
                    // One parameter object per line column is created once; the loop only changes
                    // their values and re-runs the command.
                    SqlParameter Par2 = command.Parameters.Add("@itmid", SqlDbType.Int);
                    SqlParameter Par3 = command.Parameters.Add("@actualstockbalance", SqlDbType.Decimal);
                    SqlParameter Par4 = command.Parameters.Add("@differenceinquantity", SqlDbType.Decimal);
                    SqlParameter Par5 = command.Parameters.Add("@differenceintotalcost", SqlDbType.Decimal);
                    SqlParameter Par6 = command.Parameters.Add("@differenceintotalprice", SqlDbType.Decimal);
                    foreach (IDiscrepancyReportItem item in report.ReportItems)
                    {
                        Par2.Value = item.InventoryItem.ID;
                        Par3.Value = item.ActualStockBalance;
                        Par4.Value = item.DifferenceInQuantity;
                        Par5.Value = item.DifferenceInTotalCost;
                        Par6.Value = item.DifferenceInTotalPrice;
                        command.CommandText = @"insert into stockdiscrepancyreportline (reportid, itmid, actualstockbalance, differenceinquantity, differenceintotalcost, 
                    differenceintotalprice) 
                    values (@id, @itmid, @actualstockbalance, @differenceinquantity, @differenceintotalcost, 
                    @differenceintotalprice)";
                        command.ExecuteNonQuery();
                    }
                    // The header update, line delete and all inserts commit together here; a
                    // failure before this point leaves the transaction uncommitted.
                    await transaction.CommitAsync();
                    return FensatixResponse.Success;
                }
            }
        }

        /// <summary>
        /// Save a new stock discrepancy report
        /// </summary>
        /// <param name="report">The report you want to save</param>
        public async Task<FensatixResponse> SaveAsync(StockDiscrepancyReport report)
        {
            await using (SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            await using (SqlCommand command = newcon.CreateCommand())
            {
                await newcon.OpenAsync();

                SqlTransaction transaction = newcon.BeginTransaction();
                command.Transaction = transaction;

                // The header insert leaves out id and reportdate, so both come from the database
                // and are returned through the OUTPUT clause.
                command.Parameters.AddWithValue("@stocktakeid", report.StockTake.ID);
                command.Parameters.AddWithValue("@netcostdifference", report.NetDifferenceCost);
                command.Parameters.AddWithValue("@netpricedifference", report.NetDifferenceSale);

                command.CommandText = @"insert into stockdiscrepancyreport (stocktakeid, netcostdifference, netpricedifference)
output inserted.id, inserted.reportdate
values (@stocktakeid, @netcostdifference, @netpricedifference)";
                // Get the report ID
                await using SqlDataReader reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // The passed-in report is changed in place, so the caller sees the new ID and
                    // date after saving.
                    report.ID = reader.GetInt32(0);
                    report.ReportDate = reader.GetDateTime(1);
                }
                // The reader has to be closed before the same command runs again on this
                // connection.
                await reader.CloseAsync();
                // @id is added only now, because its value is the ID just generated by the header
                // insert.
                command.Parameters.AddWithValue("@id", report.ID);

                // Insert the actual report 
                SqlParameter Par2 = command.Parameters.Add("@itmid", SqlDbType.Int);
                SqlParameter Par3 = command.Parameters.Add("@actualstockbalance", SqlDbType.Decimal);
                SqlParameter Par4 = command.Parameters.Add("@differenceinquantity", SqlDbType.Decimal);
                SqlParameter Par5 = command.Parameters.Add("@differenceintotalcost", SqlDbType.Decimal);
                SqlParameter Par6 = command.Parameters.Add("@differenceintotalprice", SqlDbType.Decimal);

                // Each item becomes one line row linked by reportid; an empty ReportItems list
                // saves just the header.
                foreach (IDiscrepancyReportItem item in report.ReportItems)
                {
                    Par2.Value = item.InventoryItem.ID;
                    Par3.Value = item.ActualStockBalance;
                    Par4.Value = item.DifferenceInQuantity;
                    Par5.Value = item.DifferenceInTotalCost;
                    Par6.Value = item.DifferenceInTotalPrice;
                    command.CommandText = @"insert into stockdiscrepancyreportline (reportid, itmid, actualstockbalance, differenceinquantity, differenceintotalcost, 
differenceintotalprice) 
values (@id, @itmid, @actualstockbalance, @differenceinquantity, @differenceintotalcost, 
@differenceintotalprice)";
                    await command.ExecuteNonQueryAsync();
                }
                // Header and line inserts commit together, so an uncommitted failure midway leaves
                // neither in the tables.
                await transaction.CommitAsync();
                return FensatixResponse.Success;
            }
        }

        /// <summary>
        /// Generate a new report from an enterred stock take doc
        /// </summary>
        /// <param name="stockTakeDocument">The stocktake doc you want to generate a report for</param>
        /// <returns>A new report if the stocktake doc can be retrieved</returns>
        public static async Task<StockDiscrepancyReport?> GenerateNewReportAsync(StockTakeDocument stockTakeDocument)
        {
            // Stays empty if no stock take line differs from its on-hand quantity, giving a report
            // with no items.
            List<IDiscrepancyReportItem> reportitems = new List<IDiscrepancyReportItem>();

            await using (SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await newcon.OpenAsync();
                await using (SqlCommand command = newcon.CreateCommand())
                {
                    command.Parameters.AddWithValue("@id", stockTakeDocument.ID);
                    // The inner join keeps only stock take lines whose item is in activeinventory;
                    // column 2 is on-hand minus counted, e.g. 10 on hand and 7 counted gives 3.
                    command.CommandText = @"select itmid, a.qty as [actual], quantity_on_hand-qty as [qty discrepancy] from stocktakeline a inner join activeinventory b on a.itmid = b.id where stocktakeid = @id";
                    SqlDataReader reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Lines with a zero discrepancy are skipped: counting 10 where 10 are on
                        // hand adds nothing.
                        if (reader.GetDecimal(2) != 0)
                        {
                            // The item object comes from InventorySqlRepository.AllById rather
                            // than from this query, and the counted quantity from column 1 is
                            // passed along with it.
                            reportitems.Add(new DiscrepancyReportItem(InventorySqlRepository.AllById[reader.GetInt32(0)], reader.GetDecimal(1)));
                        }
                    }
                    await newcon.CloseAsync();
                    await reader.CloseAsync();
                    // The report is only built in memory here; SaveAsync is what writes it to the
                    // database.
                    return new StockDiscrepancyReport(stockTakeDocument, reportitems);
                }
            }
        }
        
        /// <summary>
        /// Loads all the saved stock discrepancy reports
        /// </summary>
        /// <returns>All the currently saved stock discrepancy reports</returns>
        public static async Task<List<StockDiscrepancyReport>> Load_ReportsAsync()
        {
            using (SqlConnection newcon = new SqlConnection(FensatixSettings.ConnectionString))
            {
                await newcon.OpenAsync();
                using (SqlCommand command = newcon.CreateCommand())
                {
                    // Only ids are read here; each report is then rebuilt through
                    // DiscrepancyReportItemSqlRepository for its items and RetrieveAsync for the
                    // header and stock take.
                    command.CommandText = @"select id from stockdiscrepancyreport";
                    SqlDataReader reader1 = await command.ExecuteReaderAsync();
                    var reports = new List<StockDiscrepancyReport>();
                    while (await reader1.ReadAsync())
                    {
                        // The reader stays open across these awaited calls, so reports load one
                        // after another, in the order their ids are read.
                        reports.Add(await RetrieveAsync(reader1.GetInt32(0), await DiscrepancyReportItemSqlRepository.GetItemsForReportAsync(reader1.GetInt32(0))));

                    }
                    await reader1.CloseAsync();
                    return reports;
                }
            }
        }
    }
}
