using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Pharmacy;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Monetary;

namespace FensatixUI.NonUI_Classes
{
    /// <summary>
    /// What the start runs before the main window: the settings and the caches the screens read
    /// synchronously, then the user's sign-in and session.
    /// </summary>
    public class SessionInitializer
    {
        public SessionInitializer()
        {
        }

        /// <summary>
        /// Loads the settings and fills the caches. Users come before locations (a location names
        /// its administrator) and drugs before drug products.
        /// </summary>
        public async Task LoadDataAsync()
        {
            await FensatixSettings.Default.LoadSettings();
            await ApplicationUserSqlRepository.RefreshAsync();
            await BusinessLocationSqlRepository.RefreshAsync();
            await ClientSqlRepository.RefreshAsync();
            await SupplierSqlRepository.RefreshAsync();
            await ExpenseSqlRepository.RefreshAsync();
            await CashAccountSqlRepository.RefreshAsync();
            await ItemGroupSqlRepository.RefreshAsync();
            await DrugSqlRepository.RefreshAsync();
            await ProductSqlRepository.RefreshAsync();
            await DrugProductSqlRepository.RefreshAsync();
        }

        /// <summary>
        /// Checks the email and password; a wrong pair returns false and changes nothing. The
        /// right one makes the user the thread's principal and opens (or reuses) the user's
        /// session at the default location. Inventory and services are read for the session's
        /// location, so their caches fill once it is open.
        /// </summary>
        public async Task<bool> SignInAsync(string email, string password)
        {
            var location = BusinessLocationSqlRepository.Default;
            var user = await new ApplicationUserSqlRepository().GetUserByUsernameAndPassword(email, password, location);
            if (user is null)
                return false;
            Thread.CurrentPrincipal = user;
            await ActivitySessionSqlRepository.InitializeAsync(user, location);
            await InventorySqlRepository.RefreshAsync();
            await ServiceSqlRepository.RefreshAsync();
            return true;
        }
    }
}
