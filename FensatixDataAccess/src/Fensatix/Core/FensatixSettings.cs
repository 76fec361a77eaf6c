/*
 * Builds the database connection string from an embedded appsettings.json, holds one shared set of
 * shop settings, and moves those settings to and from an applicationsettings table in SQL Server.
 * The static constructor runs once, before the type is first used. It creates local folders, reads
 * configuration through LoadConfiguration, and stores the result behind ConnectionString. The
 * static Default instance is the copy the program shares: LoadSettings fills it one row at a time
 * and SaveAsync writes it back, both over ConnectionString. Every property setter goes through
 * SetProperty, so bound views get PropertyChanged only when a value actually changes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Fensatix.Core
{
    /// <summary>
    /// Implements INotifyPropertyChanged so UI bindings can follow changes to the settings held in
    /// Default.
    /// </summary>
    public class FensatixSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays empty until the static constructor finishes, and is never changed afterwards.
        /// </summary>
        private static string connectionString = string.Empty;
        /// <summary>
        /// If anything here throws, such as a missing embedded resource or a missing Server or
        /// Database key, the type fails to initialize and every later use of FensatixSettings
        /// throws TypeInitializationException.
        /// </summary>
        static FensatixSettings()
        {
            // The repositories keep their local caches in these folders and open them without
            // creating them.
            foreach (var folder in new[] { "Galrirex Worxpace", "Galrirex Dranerel", "Example Vendor Workspace" })
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder));

            // Configuration comes from the copy of appsettings.json compiled into the assembly,
            // not from a file on disk, so changing it means rebuilding.
            var configuration = LoadConfiguration();

            // Server and Database are required, and a missing key throws before any connection is
            // tried. An empty string is not null and is accepted here.
            string server = configuration["LocalConnectionString:Server"] ?? throw new Exception("Missing 'Server' value in 'LocalConnectionString' of appsettings.json");
            string database = configuration["LocalConnectionString:Database"] ?? throw new Exception("Missing 'Database' value in 'LocalConnectionString' of appsettings.json");

            // A missing or unparsable value counts as false, which selects SQL authentication.
            // bool.TryParse accepts "true" in any letter case but not "1", so TrustedConnection
            // set to "1" still gives false.
            bool useTrustedConnection = bool.TryParse(configuration["LocalConnectionString:TrustedConnection"], out bool trusted) && trusted;
            string username = string.Empty;
            string password = string.Empty;

            // Credentials are read only for SQL authentication. Without a UserId the fallback name
            // is used, and without a Password it is empty.
            if (!useTrustedConnection)
            {
                username = configuration["LocalConnectionString:UserId"] ?? "default_user";
                password = configuration["LocalConnectionString:Password"] ?? "";
            }

            // Uses the same parse rule as TrustedConnection. Encrypt decides between the Mandatory
            // and Optional encryption options below, and a missing key leaves
            // TrustServerCertificate off.
            bool encrypt = bool.TryParse(configuration["LocalConnectionString:Encrypt"], out bool encryptvalue) && encryptvalue;
            bool trustServerCertificate = bool.TryParse(configuration["LocalConnectionString:TrustServerCertificate"], out bool trustcertvalue) && trustcertvalue;

            // Build the connection string
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                IntegratedSecurity = useTrustedConnection,
                Encrypt = encrypt ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional,
                TrustServerCertificate = trustServerCertificate
            };

            // User ID and password are added only for SQL authentication, so a trusted connection
            // string carries no credentials.
            if (!useTrustedConnection)
            {
                builder.UserID = useTrustedConnection ? null : username;
                builder.Password = useTrustedConnection ? null : password;
            }

            // Captured once. Code that reads ConnectionString sees this value for the life of the
            // process.
            connectionString = builder.ConnectionString;
        }
        
        /// <summary>
        /// Reads the JSON resource embedded in this assembly and turns it into an IConfiguration
        /// that uses "Section:Key" lookups.
        /// </summary>
        private static IConfiguration LoadConfiguration()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The resource name is the assembly name with ".appsettings.json" appended. For an
            // assembly named Foo, the name looked up is Foo.appsettings.json, so the file must be
            // embedded under that name.
            var resourceName = assembly.GetName().Name + ".appsettings.json";

            // GetManifestResourceStream returns null when no resource has that name, and that null
            // becomes a FileNotFoundException here.
            using var stream = assembly.GetManifestResourceStream(resourceName) ?? throw new FileNotFoundException($"Embedded resource '{resourceName}' not found.");

            // Build reads the JSON stream while the providers load, so the using declaration
            // disposes the stream only after the values have been copied.
            return new ConfigurationBuilder()
                .AddJsonStream(stream)
                .Build();
        }
        
        /// <summary>
        /// Sets in-memory defaults for a new instance. Several differ from the fallbacks that
        /// LoadSettings uses when a row is missing; EnableFullTrust, for example, is false here but
        /// falls back to true there.
        /// </summary>
        public FensatixSettings()
        {
            companyName = "SAMPLE TRADING, LIMITED";
            companyAddress = "1, Example Street, Sample Town";
            companyPhone = "08000000000";
            companyLogo = "";
            receiptFooter = "Thank you for choosing us";
            companyAffiliation = "";
            updateProductDetailsOnPurchase = true;
            enableCopayment = false;
            enableDiscount = false;
            enableReturns = true;
            enableFullTrust = false;
            adminIsTrustedPro = false;
            allowNegativeInventory = false;
            sellExpiredItem = false;
            roundUpPrices = true;
            nonAdminCanUpdateInventoryQuantity = true;
            allowSalesToMakePurchase = false;
            allowUsersToViewOwnTotals = true;
            enablePaymentByCashier = true;
            enableInterAccountTransferByCashier = true;

            installationID = "";
            defaultPrintOption = "";
            salesPrintOption = "";
            cashRegisterPrintOption = "";
            pickUpPrintOption = "";
            hideCustomerHistory = true;
            allowUsersToViewHistory = true;
            showHistoryPanel = true;
            showQueuePanel = true;
            showOSTrackerPanel = true;
            showExpiryHotlist = true;
            // Matches the "1" fallback that LoadSettings uses for defaultcustomer.
            defaultCustomer = 1;
            defaultCashAccount = 1;
            showItemsInUnpaidInvoice = false;
            showItemsInPaidInvoice = true;
            showBarcodeInUnpaidInvoice = true;
            showBarcodeInPaidInvoice = false;
            defaultWindow = 0;
            autoSubmitPayment = false;
            closeWithShortage = true;
            // Matches the fallback of 100 that LoadSettings uses for maxallowableshortage.
            maxAllowableShortage = 100M;
            printRefunds = false;
            printReceiptOnPayment = false;
            enableWholesale = false;
            showCustomerBalanceOnReceipt = false;
        }

        /// <summary>
        /// Backing fields for the properties below. They are written directly only in the
        /// constructor, so setting them there raises no PropertyChanged.
        /// </summary>
        private string companyName;
        private string companyAddress;
        private string companyPhone;
        private string companyLogo;
        private string receiptFooter;
        private string companyAffiliation;

        private bool updateProductDetailsOnPurchase;
        private bool enableCopayment;
        private bool enableDiscount;
        private bool enableReturns;
        private bool enableFullTrust;
        private bool adminIsTrustedPro;
        private bool allowNegativeInventory;
        private bool sellExpiredItem;
        private bool roundUpPrices;
        private bool nonAdminCanUpdateInventoryQuantity;
        private bool allowSalesToMakePurchase;
        private bool allowUsersToViewOwnTotals;
        private bool enablePaymentByCashier;
        private bool enableInterAccountTransferByCashier;

        private string installationID;
        private string defaultPrintOption;
        private string salesPrintOption;
        private string cashRegisterPrintOption;
        private string pickUpPrintOption;
        private bool hideCustomerHistory;
        private bool allowUsersToViewHistory;
        private bool showHistoryPanel;
        private bool showQueuePanel;
        private bool showOSTrackerPanel;
        private bool showExpiryHotlist;
        private int defaultCustomer;
        private int defaultCashAccount;
        private bool showItemsInUnpaidInvoice;
        private bool showItemsInPaidInvoice;
        private bool showBarcodeInUnpaidInvoice;
        private bool showBarcodeInPaidInvoice;
        private int defaultWindow;
        private bool autoSubmitPayment;
        private bool closeWithShortage;
        private decimal maxAllowableShortage;
        private bool printRefunds;
        private bool printReceiptOnPayment;
        private bool enableWholesale;
        private bool showCustomerBalanceOnReceipt;

        /// <summary>
        /// Each setter passes its backing field by ref to SetProperty. The compiler fills in the
        /// property name, so the event names the property that changed.
        /// </summary>
        public string CompanyName { get { return companyName; } set { SetProperty(value, ref companyName); } }
        public string CompanyAddress { get { return companyAddress; } set { SetProperty(value, ref companyAddress); } }
        public string CompanyPhone { get { return companyPhone; } set { SetProperty(value, ref companyPhone); } }
        public string ReceiptFooter { get { return receiptFooter; } set { SetProperty(value, ref receiptFooter); } }
        public string CompanyAffiliation { get { return companyAffiliation; } set { SetProperty(value, ref companyAffiliation); } }
        public string CompanyLogo { get { return companyLogo; } set { SetProperty(value, ref companyLogo); } }

        public bool UpdateProductDetailsOnPurchase { get { return updateProductDetailsOnPurchase; } set { SetProperty(value, ref updateProductDetailsOnPurchase); } }
        public bool EnableCopayment { get { return enableCopayment; } set { SetProperty(value, ref enableCopayment); } }
        public bool EnableDiscount { get { return enableDiscount; } set { SetProperty(value, ref enableDiscount); } }
        public bool EnableReturns { get { return enableReturns; } set { SetProperty(value, ref enableReturns); } }
        public bool EnableFullTrust { get { return enableFullTrust; } set { SetProperty(value, ref enableFullTrust); } }
        public bool AdminIsTrustedPro { get { return adminIsTrustedPro; } set { SetProperty(value, ref adminIsTrustedPro); } }
        public bool AllowNegativeInventory { get { return allowNegativeInventory; } set { SetProperty(value, ref allowNegativeInventory); } }
        public bool SellExpiredItem { get { return sellExpiredItem; } set { SetProperty(value, ref sellExpiredItem); } }
        public bool RoundUpPrices { get { return roundUpPrices; } set { SetProperty(value, ref roundUpPrices); } }
        public bool NonAdminCanUpdateInventoryQuantity { get { return nonAdminCanUpdateInventoryQuantity; } set { SetProperty(value, ref nonAdminCanUpdateInventoryQuantity); } }
        public bool AllowSalesToMakePurchase { get { return allowSalesToMakePurchase; } set { SetProperty(value, ref allowSalesToMakePurchase); } }
        public bool AllowUsersToViewOwnTotals { get { return allowUsersToViewOwnTotals; } set { SetProperty(value, ref allowUsersToViewOwnTotals); } }
        public bool EnablePaymentByCashier { get { return enablePaymentByCashier; } set { SetProperty(value, ref enablePaymentByCashier); } }
        public bool EnableInterAccountTransferByCashier { get { return enableInterAccountTransferByCashier; } set { SetProperty(value, ref enableInterAccountTransferByCashier); } }
        public string InstallationID { get { return installationID; } set { SetProperty(value, ref installationID); } }

        public string DefaultPrintOption { get { return defaultPrintOption; } set { SetProperty(value, ref defaultPrintOption); } }
        public string SalesPrintOption { get { return salesPrintOption; } set { SetProperty(value, ref salesPrintOption); } }
        public string CashRegisterPrintOption { get { return cashRegisterPrintOption; } set { SetProperty(value, ref cashRegisterPrintOption); } }
        public string PickUpPrintOption { get { return pickUpPrintOption; } set { SetProperty(value, ref pickUpPrintOption); } }

        public bool HideCustomerHistory { get { return hideCustomerHistory; } set { SetProperty(value, ref hideCustomerHistory); } }
        public bool AllowUsersToViewHistory { get { return allowUsersToViewHistory; } set { SetProperty(value, ref allowUsersToViewHistory); } }
        public bool ShowHistoryPanel { get { return showHistoryPanel; } set { SetProperty(value, ref showHistoryPanel); } }
        public bool ShowQueuePanel { get { return showQueuePanel; } set { SetProperty(value, ref showQueuePanel); } }
        public bool ShowOSTrackerPanel { get { return showOSTrackerPanel; } set { SetProperty(value, ref showOSTrackerPanel); } }
        public bool ShowExpiryHotlist { get { return showExpiryHotlist; } set { SetProperty(value, ref showExpiryHotlist); } }
        public int DefaultCustomer { get { return defaultCustomer; } set { SetProperty(value, ref defaultCustomer); } }
        public int DefaultCashAccount { get { return defaultCashAccount; } set { SetProperty(value, ref defaultCashAccount); } }
        public bool ShowItemsInUnpaidInvoice { get { return showItemsInUnpaidInvoice; } set { SetProperty(value, ref showItemsInUnpaidInvoice); } }
        public bool ShowItemsInPaidInvoice { get { return showItemsInPaidInvoice; } set { SetProperty(value, ref showItemsInPaidInvoice); } }
        public bool ShowBarcodeInUnpaidInvoice { get { return showBarcodeInUnpaidInvoice; } set { SetProperty(value, ref showBarcodeInUnpaidInvoice); } }
        public bool ShowBarcodeInPaidInvoice { get { return showBarcodeInPaidInvoice; } set { SetProperty(value, ref showBarcodeInPaidInvoice); } }
        public int DefaultWindow { get { return defaultWindow; } set { SetProperty(value, ref defaultWindow); } }
        public bool AutoSubmitPayment { get { return autoSubmitPayment; } set { SetProperty(value, ref autoSubmitPayment); } }
        public bool CloseWithShortage { get { return closeWithShortage; } set { SetProperty(value, ref closeWithShortage); } }
        public decimal MaxAllowableShortage { get { return maxAllowableShortage; } set { SetProperty(value, ref maxAllowableShortage); } }
        public bool PrintRefunds { get { return printRefunds; } set { SetProperty(value, ref printRefunds); } }
        public bool PrintReceiptOnPayment { get { return printReceiptOnPayment; } set { SetProperty(value, ref printReceiptOnPayment); } }
        public bool EnableWholesale { get { return enableWholesale; } set { SetProperty(value, ref enableWholesale); } }
        public bool ShowCustomerBalanceOnReceipt { get { return showCustomerBalanceOnReceipt; } set { SetProperty(value, ref showCustomerBalanceOnReceipt); } }

        /// <summary>
        /// Read-only. The static constructor fixes its value before any member of the type can be
        /// reached.
        /// </summary>
        public static string ConnectionString { get { return connectionString; } }
        /// <summary>
        /// Static field initializers run before the static constructor body, so this instance is
        /// built while connectionString is still empty. The instance constructor must therefore not
        /// read ConnectionString.
        /// </summary>
        private static readonly FensatixSettings defaultSettings = new FensatixSettings();
        /// <summary>
        /// The single shared instance. LoadSettings and SaveAsync both act on it, whichever
        /// instance they are called on.
        /// </summary>
        public static FensatixSettings Default { get { return defaultSettings; } }

        /// <summary>
        /// Writes the values of Default, not of the instance it is called on, as one UPDATE per
        /// setting. A new connection is opened for each call. Errors from opening or from any
        /// statement propagate to the caller.
        /// </summary>
        public async Task<FensatixResponse> SaveAsync()
        {
            using SqlConnection newcon = new (ConnectionString);
            await newcon.OpenAsync();
            // One command is reused for every update; only the two parameter values change between
            // executions.
            SqlCommand cmd = new () { Connection = newcon };
            cmd.CommandText = "update applicationsettings set settingvalue = @par1 where settingname = @par2";
            // par1 holds the value and par2 the setting name. Each update below reuses both
            // parameters in that roles.
            var par1 = new SqlParameter("@par1", Default.EnableCopayment);
            var par2 = new SqlParameter("@par2", "enablecopayment");
            cmd.Parameters.Add(par1); cmd.Parameters.Add(par2);
            // The row count is discarded. A setting name with no row updates nothing and inserts
            // nothing, so only rows that already exist are changed.
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.EnableDiscount; par2.Value = "enablediscount";
            _ = await cmd.ExecuteNonQueryAsync();

            // There is no transaction, so if a later update throws, the rows written before it
            // keep their new values.
            par1.Value = Default.EnableReturns; par2.Value = "enablereturns";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.EnableFullTrust; par2.Value = "enablefulltrust";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.AdminIsTrustedPro; par2.Value = "administrustedpro";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.AllowNegativeInventory; par2.Value = "allownegativeinventory";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.SellExpiredItem; par2.Value = "sellexpireditem";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.RoundUpPrices; par2.Value = "roundupprices";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.NonAdminCanUpdateInventoryQuantity; par2.Value = "nonadmincanUpdateinventoryquantity";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.AllowSalesToMakePurchase; par2.Value = "allowsalestomakepurchase";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.UpdateProductDetailsOnPurchase; par2.Value = "updateproductdetailsonpurchase";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.AllowUsersToViewOwnTotals; par2.Value = "allowuserstoviewowntotals";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.AllowUsersToViewHistory; par2.Value = "allowuserstoviewhistory";
            _ = await cmd.ExecuteNonQueryAsync();

            // This key text must match the text LoadSettings reads, character for character, or
            // the value saved here is never read back.
            par1.Value = Default.EnablePaymentByCashier; par2.Value = "allowcashiertomakepaymment";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.EnableInterAccountTransferByCashier; par2.Value = "allowcashiertomaketransfer";
            _ = await cmd.ExecuteNonQueryAsync();

            // The four print options are stored under the short names default, sales, cashregister
            // and pickup.
            par1.Value = Default.DefaultPrintOption; par2.Value = "default";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.SalesPrintOption; par2.Value = "sales";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.CashRegisterPrintOption; par2.Value = "cashregister";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.PickUpPrintOption; par2.Value = "pickup";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.HideCustomerHistory; par2.Value = "hidecustomerhistory";
            _ = await cmd.ExecuteNonQueryAsync();

            // The value is an int here, and LoadSettings reads it back as a string and parses it
            // with int.Parse.
            par1.Value = Default.DefaultCustomer; par2.Value = "defaultcustomer";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.ShowItemsInUnpaidInvoice; par2.Value = "showitemsinunpaidinvoice";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.ShowItemsInPaidInvoice; par2.Value = "showitemsinpaidinvoice";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.ShowBarcodeInUnpaidInvoice; par2.Value = "showbarcodeinunpaidinvoice";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.ShowBarcodeInPaidInvoice; par2.Value = "showbarcodeinpaidinvoice";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.CloseWithShortage; par2.Value = "closewithshortage";
            _ = await cmd.ExecuteNonQueryAsync();

            // LoadSettings reads this row back through a decimal cast, so the number stored here
            // must convert cleanly.
            par1.Value = Default.MaxAllowableShortage; par2.Value = "maxallowableshortage";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.EnableWholesale; par2.Value = "enablewholesale";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.PrintReceiptOnPayment; par2.Value = "printreceiptafterpayment";
            _ = await cmd.ExecuteNonQueryAsync();

            par1.Value = Default.ShowCustomerBalanceOnReceipt; par2.Value = "showcustomerbalanceoninvoice";
            _ = await cmd.ExecuteNonQueryAsync();

            // Runs after all setting updates. The new text has no parameters, so @par1 and @par2
            // stay attached but are not used.
            cmd.CommandText = "update appstatus set statusvalue = 1 where statusname = 'FensatixSettingschanged'";
            _ = await cmd.ExecuteNonQueryAsync();

            // Success is the only result returned. Failures arrive as exceptions, never as a
            // failed response.
            return FensatixResponse.Success;

        }

        /// <summary>
        /// Fills Default from the applicationsettings table. A row that is missing or NULL takes
        /// the fallback written at each call. Only a failed connection open becomes a failed
        /// response; any error in a query propagates.
        /// </summary>
        public async Task<FensatixResponse> LoadSettings()
        {
            using SqlConnection newcon = new (ConnectionString);
            // The catch covers only OpenAsync. A bad query or a value that cannot be converted
            // still throws out of this method.
            try
            {
                await newcon.OpenAsync();
            }
            catch (Exception)
            {
                return new FensatixResponse(false, "Network Connection Failed");
            }
            using SqlCommand cmd = new("select statusvalue from appstatus where statusname = 'settingschanged'", newcon);
            // This replaces the text passed to the constructor before anything runs. All reads
            // below go through this command and its single parameter.
            cmd.CommandText = "select settingvalue from applicationsettings where settingname = @settingname";
            cmd.Connection = newcon;
            // One VarChar parameter is shared by all the helper functions below, which change only
            // its Value between reads.
            var settingname = new SqlParameter()
            {
                ParameterName = "@settingname",
                Value = "companyaffiliation",
                SqlDbType = SqlDbType.VarChar
            };
            cmd.Parameters.Add(settingname);
            object result;
            result = await cmd.ExecuteScalarAsync();
            // ExecuteScalarAsync gives null when no row matches. A NULL column gives DBNull, whose
            // ToString is empty, so both cases end as "".
            Default.CompanyAffiliation = result?.ToString() ?? "";

            // Reads one setting as text. It returns the fallback when no row exists (null) or the
            // value is NULL (DBNull). It uses whatever CommandText the command holds at the time
            // of the call.
            async Task<string> getvalue(DbCommand cmd, string key, string fallback)
            {
                settingname.Value = key;
                var result = await cmd.ExecuteScalarAsync();
                return result is DBNull || result == null ? fallback : result.ToString()!;
            }

            // Unboxes with (decimal), which needs the query to return a SQL decimal. It only works
            // after CommandText has been switched to the decimal cast.
            async Task<decimal> getdecimalvalue(DbCommand cmd, string key, decimal fallback)
            {
                settingname.Value = key;
                var result = await cmd.ExecuteScalarAsync();
                return result is DBNull || result == null ? fallback : (decimal)result;
            }

            // Unboxes with (bool), which needs a SQL bit. It only works after CommandText has been
            // switched to the bit cast.
            async Task<bool> getbooleanvalue(DbCommand cmd, string key, bool fallback)
            {
                settingname.Value = key;
                var result = await cmd.ExecuteScalarAsync();
                return result is DBNull || result == null ? fallback : (bool)result;
            }
            // All text reads have to come before the CommandText changes below, because each
            // helper runs whatever query the shared command holds.
            Default.CompanyName = await getvalue(cmd, "companyname", "Sample Trading, Limited");
            Default.CompanyAddress = await getvalue(cmd, "companyaddress", "Software, Drugs and Packaging");
            Default.CompanyPhone = await getvalue(cmd, "companyphone", "info@sample-trading.example - 08000000000");
            Default.ReceiptFooter = await getvalue(cmd, "receiptfooter", "Thanks for your Patronage");
            Default.CompanyLogo = await getvalue(cmd, "companylogo", "logo");
            Default.DefaultPrintOption = await getvalue(cmd, "default", "");
            Default.SalesPrintOption = await getvalue(cmd, "sales", "");
            Default.CashRegisterPrintOption = await getvalue(cmd, "cashregister", "");
            Default.PickUpPrintOption = await getvalue(cmd, "pickup", "");
            // int.Parse throws FormatException on a stored value such as "abc". That error escapes
            // the method, and only the settings assigned before it have been updated.
            Default.DefaultCustomer = int.Parse(await getvalue(cmd, "defaultcustomer", "1"));

            // With no precision given, SQL Server's decimal defaults to zero decimal places, so
            // fractions in the stored text are not kept. A stored value that cannot convert makes
            // the query itself fail.
            cmd.CommandText = "select cast(settingvalue as decimal) from applicationsettings where settingname = @settingname";
            Default.MaxAllowableShortage = await getdecimalvalue(cmd, "maxallowableshortage", 100);


            // SQL Server turns the text 'true' or 'false' and numeric text such as '1' or '0' into
            // bit. Other text makes the query fail.
            cmd.CommandText = "select cast(settingvalue as bit) from applicationsettings where settingname = @settingname";
            Default.EnableCopayment = await getbooleanvalue(cmd, "enablecopayment", false);
            Default.EnableDiscount = await getbooleanvalue(cmd, "enablediscount", false);
            Default.EnableReturns = await getbooleanvalue(cmd, "enablereturns", true);
            // Fallbacks here differ from the constructor defaults. EnableFullTrust,
            // AdminIsTrustedPro, AllowSalesToMakePurchase and EnableWholesale all fall back to
            // true, but the constructor sets them false.
            Default.EnableFullTrust = await getbooleanvalue(cmd, "enablefulltrust", true);
            Default.AdminIsTrustedPro = await getbooleanvalue(cmd, "administrustedpro", true);
            Default.AllowNegativeInventory = await getbooleanvalue(cmd, "allownegativeinventory", false);
            Default.SellExpiredItem = await getbooleanvalue(cmd, "sellexpireditem", false);
            Default.RoundUpPrices = await getbooleanvalue(cmd, "roundupprices", true);
            Default.NonAdminCanUpdateInventoryQuantity = await getbooleanvalue(cmd, "nonadmincanUpdateinventoryquantity", true);
            Default.AllowSalesToMakePurchase = await getbooleanvalue(cmd, "allowsalestomakepurchase", true);
            Default.UpdateProductDetailsOnPurchase = await getbooleanvalue(cmd, "updateproductdetailsonpurchase", true);
            Default.AllowUsersToViewOwnTotals = await getbooleanvalue(cmd, "allowuserstoviewowntotals", true);
            Default.AllowUsersToViewHistory = await getbooleanvalue(cmd, "allowuserstoviewhistory", true);
            Default.EnablePaymentByCashier = await getbooleanvalue(cmd, "allowcashiertomakepaymment", true);
            Default.EnableInterAccountTransferByCashier = await getbooleanvalue(cmd, "allowcashiertomaketransfer", true);

            Default.HideCustomerHistory = await getbooleanvalue(cmd, "hidecustomerhistory", true);
            // The three panel flags and AutoSubmitPayment are read here, but SaveAsync has no
            // update for them, so it does not persist changes to them.
            Default.ShowHistoryPanel = await getbooleanvalue(cmd, "showhistorypanel", true);
            Default.ShowQueuePanel = await getbooleanvalue(cmd, "showqueuepanel", true);
            Default.ShowOSTrackerPanel = await getbooleanvalue(cmd, "showostrackerpanel", true);
            Default.ShowItemsInUnpaidInvoice = await getbooleanvalue(cmd, "showitemsinunpaidinvoice", true);
            Default.ShowItemsInPaidInvoice = await getbooleanvalue(cmd, "showitemsinpaidinvoice", true);
            Default.ShowBarcodeInUnpaidInvoice = await getbooleanvalue(cmd, "showbarcodeinunpaidinvoice", true);
            Default.ShowBarcodeInPaidInvoice = await getbooleanvalue(cmd, "showbarcodeinpaidinvoice", true);
            Default.AutoSubmitPayment = await getbooleanvalue(cmd, "autosubmitpayment", true);
            Default.CloseWithShortage = await getbooleanvalue(cmd, "closewithshortage", true);
            Default.PrintReceiptOnPayment = await getbooleanvalue(cmd, "printreceiptafterpayment", true);
            Default.EnableWholesale = await getbooleanvalue(cmd, "enablewholesale", true);
            Default.ShowCustomerBalanceOnReceipt = await getbooleanvalue(cmd, "showcustomerbalanceoninvoice", false);

            // Returned after every setting has been assigned. Each assignment may already have
            // raised PropertyChanged on Default along the way.
            return FensatixResponse.Success;

        }

        /// <summary>
        /// Raised with the name of the property that changed; it is null while nothing is
        /// subscribed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The compiler-supplied caller name becomes the property name when a call omits the
        /// argument. The empty default applies only when the method is called from outside any
        /// member name.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the current one,
        /// and returns whether it changed. For example, setting RoundUpPrices to true while it is
        /// already true returns false and raises no event.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T storage, [CallerMemberName] string propertyName = "")
        {
            // The static object.Equals handles a null on either side and compares boxed value
            // types by value, so equal ints, bools and decimals count as unchanged.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
