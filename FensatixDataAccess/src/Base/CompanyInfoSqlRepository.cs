/*
 * Writes the company details into the applicationsettings table one row at a time, flags the
 * change in appstatus, then copies the same values into FensatixSettings.Default and saves it. All
 * steps share one opened connection.
 */
using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base;
public class CompanyInfoSqlRepository
{
    public static async Task<FensatixResponse> SaveCompanyInfo(CompanyInfo companyInfo)
    {
        using SqlConnection connection = new(FensatixSettings.ConnectionString);
        await connection.OpenAsync();
        // One command handles all six updates; only the parameter values change between
        // executions.
        SqlCommand cmd = new("update applicationsettings set settingvalue = @par1 where settingname = @par2", connection);
        // A null property is written as DBNull; the cast to object lets ?? combine the property's
        // type with DBNull.
        SqlParameter par1 = new("@par1", companyInfo.CompanyName ?? (object)DBNull.Value);
        SqlParameter par2 = new("@par2", "companyname");
        cmd.Parameters.Add(par1);
        cmd.Parameters.Add(par2);
        await cmd.ExecuteNonQueryAsync();
        par1.Value = companyInfo.CompanyAffiliation ?? (object)DBNull.Value;
        par2.Value = "companyaffiliation";
        await cmd.ExecuteNonQueryAsync();
        par1.Value = companyInfo.CompanyAddress ?? (object)DBNull.Value;
        par2.Value = "companyaddress";
        await cmd.ExecuteNonQueryAsync();
        par1.Value = companyInfo.CompanyPhone ?? (object)DBNull.Value;
        par2.Value = "companyphone";
        await cmd.ExecuteNonQueryAsync();
        par1.Value = companyInfo.ReceiptFooter ?? (object)DBNull.Value;
        par2.Value = "receiptfooter";
        await cmd.ExecuteNonQueryAsync();
        par1.Value = companyInfo.CompanyLogo ?? (object)DBNull.Value;
        par2.Value = "companylogo";
        await cmd.ExecuteNonQueryAsync();
        // The same command gets new text; par1 and par2 stay attached, but this statement does not
        // reference them.
        cmd.CommandText = "update appstatus set statusvalue = 1 where statusname = 'settingschanged'";
        await cmd.ExecuteNonQueryAsync();
        // Copies the values just written into the shared settings object, which SaveAsync then
        // persists.
        FensatixSettings.Default.CompanyAffiliation = companyInfo.CompanyAffiliation;
        FensatixSettings.Default.CompanyName = companyInfo.CompanyName;
        FensatixSettings.Default.CompanyAddress = companyInfo.CompanyAddress;
        FensatixSettings.Default.CompanyPhone = companyInfo.CompanyPhone;
        FensatixSettings.Default.ReceiptFooter = companyInfo.ReceiptFooter;
        FensatixSettings.Default.CompanyLogo = companyInfo.CompanyLogo;
        await FensatixSettings.Default.SaveAsync();
        return FensatixResponse.Success;
    }


}
