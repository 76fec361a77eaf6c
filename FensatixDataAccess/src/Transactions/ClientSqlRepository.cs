/*
 * Loads every customer by joining person to customer and keeps them in a bound list plus an ID
 * dictionary shared by the whole process. RefreshAsync builds the new set in a local list first
 * and swaps it in only when rows came back. A read that throws or returns no rows therefore leaves
 * the cached customers as they were. Default looks up the ID remembered from the row flagged
 * isdefault.
 */
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Transactions
{
    /// <summary>
    /// Customers: a person row with a customer row holding the account. The whole list is held in
    /// static, process-wide collections that the screens read synchronously.
    /// </summary>
    public static class ClientSqlRepository
    {
        /// <summary>
        /// This stays one instance for the life of the process so views bound to it stay bound
        /// across refreshes; a refresh clears it and refills it.
        /// </summary>
        private static readonly BindingList<Client> all = [];

        private static readonly Dictionary<int, Client> allById = [];

        /// <summary>
        /// Set during a refresh when a row has isdefault; a refresh with no flagged row leaves the
        /// previous value in place.
        /// </summary>
        private static int defaultClientID;

        public static BindingList<Client> All => all;

        public static Dictionary<int, Client> AllById => allById;

        /// <summary>
        /// The customer flagged isdefault (the walk-in customer), else the first one.
        /// </summary>
        public static Client Default => allById.TryGetValue(defaultClientID, out var client) ? client : all.First();

        /// <summary>
        /// Reloads every customer from the server. An empty result leaves the lists as they were.
        /// </summary>
        public static async Task RefreshAsync()
        {
            await using var newcon = new SqlConnection(FensatixSettings.ConnectionString);
            await using var command = newcon.CreateCommand();
            await newcon.OpenAsync();

            command.CommandText = @"select a.id, a.firstname, a.othernames, a.email, a.address, a.phone, a.country, a.city, 
                a.created, a.isinactive, a.userass, b.currentbalance, b.openingbalance, b.creditlimit, b.lastvisit, b.isdefault 
                from person a inner join customer b on a.id = b.person_id";

            var items = new List<Client>();
            await using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // Null text columns become empty strings, a null creator becomes 0 and a null
                    // credit limit becomes -1; isinactive and created are read without a null
                    // check.
                    var client = new Client(reader.GetString("firstname"), reader["userass"] is DBNull ? 0 : reader.GetInt32("userass"),
                        reader["othernames"] is DBNull ? null : reader.GetString("othernames"))
                    {
                        Email = reader["email"] is DBNull ? string.Empty : reader.GetString("email"),
                        Address = reader["address"] is DBNull ? string.Empty : reader.GetString("address"),
                        Phone = reader["phone"] is DBNull ? string.Empty : reader.GetString("phone"),
                        Country = reader["country"] is DBNull ? string.Empty : reader.GetString("country"),
                        City = reader["city"] is DBNull ? string.Empty : reader.GetString("city"),
                        CurrentBalance = reader["currentbalance"] is DBNull ? 0 : reader.GetDecimal("currentbalance"),
                        OpeningBalance = reader["openingbalance"] is DBNull ? 0 : reader.GetDecimal("openingbalance"),
                        CreditLimit = reader["creditlimit"] is DBNull ? -1 : reader.GetDecimal("creditlimit"),
                        IsInactive = reader.GetBoolean("isinactive"),
                        Created = reader.GetDateTime("created"),
                        ID = reader.GetInt32("id")
                    };
                    if (reader["lastvisit"] is not DBNull)
                        client.SetLastVisit(reader.GetDateTime("lastvisit"));
                    // If several rows are flagged, the last one read wins.
                    if (reader.GetBoolean("isdefault"))
                        defaultClientID = client.ID;
                    items.Add(client);
                }
            }

            if (items.Count > 0)
            {
                all.Clear();
                allById.Clear();
                foreach (var item in items)
                {
                    all.Add(item);
                    // A repeated ID would appear twice in the list while the dictionary keeps the
                    // later row.
                    allById[item.ID] = item;
                }
            }
        }
    }
}
