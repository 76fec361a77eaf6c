/*
 * Loads the lines of one stock discrepancy report, turning each stockdiscrepancyreportline row
 * into a DiscrepancyReportItem whose item is resolved through InventorySqlRepository.AllById.
 */
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.Core.StockTaking;
using Fensatix.DataAccess.Inventory;
using System.Data;

namespace Fensatix.DataAccess.Transactions.Inventory;

public class DiscrepancyReportItemSqlRepository
{
    /// <summary>
    /// Returns an empty list when the report id has no lines.
    /// </summary>
    public static async Task<List<IDiscrepancyReportItem>> GetItemsForReportAsync(int reportId)
    {
        List<IDiscrepancyReportItem> myReturn = [];
        await using (SqlConnection connection = new(FensatixSettings.ConnectionString))
        {
            await connection.OpenAsync();
            await using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = @"select itmid, actualstockbalance, differenceinquantity, differenceintotalcost, differenceintotalprice 
                from stockdiscrepancyreportline where reportID = @reportid";
                command.Parameters.Add(new SqlParameter("@reportid", reportId));
                await using (SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                        myReturn.Add(new DiscrepancyReportItem(InventorySqlRepository.AllById[reader.GetInt32(0)], reader.GetDecimal(1),
                                    reader.GetDecimal(2), reader.GetDecimal(3), reader.GetDecimal(4)));
                    await reader.CloseAsync();
                }
            }
        }
        return myReturn;
    }
}
