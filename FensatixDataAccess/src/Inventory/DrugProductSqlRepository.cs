/*
 * Persists drug products to SQL Server and keeps static in-memory caches of them in step with the
 * database. Each write opens its own connection and transaction, runs a series of statements on
 * one reused command whose parameters pile up, commits, and only then edits the caches. A drug
 * product spans a product row, a drug_product row keyed by the same id, and child rows in
 * drug_active_ingredients and drug_product_class. Saves insert parent rows first and deletes
 * remove child rows first. RefreshAsync rebuilds the caches from the database and resolves
 * ingredient ids through DrugSqlRepository.KnownDrugs, so that list has to be loaded before it
 * runs.
 */
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Pharmacy;

namespace Fensatix.DataAccess.Inventory
{
    public class DrugProductSqlRepository : SqlRepository<DrugProduct>
    {
        public override Task<DrugProduct> RetrieveAsync(int id)
        {
            throw new NotImplementedException();
        }
        protected override Task<DrugProduct> MapFromReader(SqlDataReader reader)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Shared by every instance; a BindingList, so views bound to it see each Add, Remove and
        /// Clear.
        /// </summary>
        private static readonly BindingList<DrugProduct> all = [];

        /// <summary>
        /// Keyed by product id and kept in step with All by SaveAsync, DeleteAsync and
        /// RefreshAsync.
        /// </summary>
        private static readonly Dictionary<int, DrugProduct> allById = [];
        public static Dictionary<int, DrugProduct> AllById { get => allById; }

        public static BindingList<DrugProduct> All { get => all; }

        public override async Task<FensatixResponse> DeleteAsync(int id)
        {
            // An id of 0 throws instead of returning a failure response, unlike the checks in
            // SaveAsync.
            if (id == 0)
            {
                throw new Exception("A valid ID is required!");
            }
            await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            await using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            // Added once and reused by all four deletes below, since only CommandText changes
            // between them.
            command.Parameters.AddWithValue("@id", id);
            try
            {
                // Child rows go first, then drug_product, then product: the reverse of the insert
                // order in SaveAsync.
                command.CommandText = "delete from drug_product_class where drug_product_id = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "delete from drug_active_ingredients where drug_product_id = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "delete from drug_product where product_id = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "delete from product where id = @id";
                await command.ExecuteNonQueryAsync();
                // The caches change only after the commit, so a delete that rolls back leaves them
                // as they were.
                transaction.Commit();
                _ = All.Remove(AllById[id]);
                _ = AllById.Remove(id);
                // SaveAsync also puts the drug product in ProductSqlRepository's caches.
                _ = ProductSqlRepository.All.Remove(ProductSqlRepository.AllById[id]);
                _ = ProductSqlRepository.AllById.Remove(id);
                return new(true, "Success");
            }
            catch (SqlException ex)
            {
                transaction.Rollback();
                return new(false, ex.Message);
            }
        }

        public override async Task<FensatixResponse> SaveAsync(DrugProduct drug)
        {
            // A null, empty or whitespace-only name is refused before any connection is opened.
            if (string.IsNullOrWhiteSpace(drug.Name))
            {
                return new(false, "Invalid Name!");
            }
            // The duplicate check runs against the in-memory list only. It compares the name as it
            // will be stored, with the branded suffix added below.
            if (All.Where(x => x.Name == (drug.IsBranded ? drug.Name + "®" : drug.Name)).FirstOrDefault() != null)
            {
                return new(false, "An item with the same name exists!");
            }
            // The suffix is written into the caller's object, so the DrugProduct passed in keeps
            // the stored name after the call. For example, "Paracetamol" with IsBranded set is
            // stored and cached as "Paracetamol®".
            if (drug.IsBranded)
            {
                drug.Name += "®";
            }
            await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            await using SqlCommand command = newcon.CreateCommand();
            command.Connection = newcon;
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            // Each parameter stays on the command for the rest of the method, so the later
            // statements can reuse these and must use new names for their own.
            command.Parameters.AddWithValue("@prduct_name", drug.Name);
            command.Parameters.AddWithValue("@ordr_lvl", drug.OrderLevel);
            command.Parameters.AddWithValue("@optm_qty", drug.OptimumQuantity);
            command.Parameters.AddWithValue("@emgncy_order_level", drug.EmergencyOrderLevel);
            command.Parameters.AddWithValue("@invntry_group", drug.Group);
            command.Parameters.AddWithValue("@is_inctv", drug.IsInactive);
            command.Parameters.AddWithValue("@assted_user", drug.AssociatedUser);
            command.Parameters.AddWithValue("@openingbal", drug.OpeningBalance);
            command.Parameters.AddWithValue("@barcode", drug.Barcode != null ? drug.Barcode : DBNull.Value);
            command.Parameters.AddWithValue("@markup", drug.DefaultMarkUpPercent);
            // The output clause returns the generated id and created timestamp as a result set,
            // which is why this runs through a reader rather than ExecuteNonQuery.
            command.CommandText = @"insert into product (product_name, order_level, optimum_quantity, emergency_order_level, 
                groupname, isinactive, userass, barcode, defaultmarkup, openingbalance) output inserted.id, inserted.created 
                values (@prduct_name, @ordr_lvl, @optm_qty, @emgncy_order_level, @invntry_group, 
                @is_inctv, @assted_user, @barcode, @markup, @openingbal)";
            SqlDataReader reader = await command.ExecuteReaderAsync();
            try
            {
                // The insert yields one row; its id must be on the drug before the child inserts
                // below, which all key on @id.
                while (await reader.ReadAsync())
                {
                    drug.ID = reader.GetInt32(0);
                    drug.Created = reader.GetDateTime(1);
                }

                // The reader has to be closed before the same command can run another statement on
                // this connection.
                await reader.CloseAsync();
                // Added only now, because the id is known only after the product insert.
                command.Parameters.AddWithValue("@id", drug.ID);
                command.Parameters.AddWithValue("@is_branded", drug.IsBranded);
                command.Parameters.AddWithValue("@manufacturer", drug.Manufacturer);
                command.Parameters.AddWithValue("@ma_holder", drug.MAHolder);
                command.Parameters.AddWithValue("@country_manufactured", drug.CountryManufactured);
                command.Parameters.AddWithValue("@dosage_form", drug.DosageForm);
                command.CommandText = @"insert into drug_product (product_id, is_branded, manufacturer, ma_holder, country_manufactured, dosage_form) values 
                (@id, @is_branded, @manufacturer, @ma_holder, @country_manufactured, @dosage_form)";
                await command.ExecuteNonQueryAsync();
                // Created once, with only Value changed per item, since adding the same parameter
                // name again on each pass would clash.
                SqlParameter drugIdParameter = command.Parameters.Add("@drug_id", System.Data.SqlDbType.Int);
                SqlParameter amountPerUnitParameter = command.Parameters.Add("@amount_per_unit", System.Data.SqlDbType.VarChar);
                // One row per ingredient, keyed by the ingredient's own ID; an empty list inserts
                // none.
                foreach (IDrug item in drug.ActiveIngredients)
                {
                    drugIdParameter.Value = item.ID;
                    // The amount per unit is always written as NULL here.
                    amountPerUnitParameter.Value = DBNull.Value;
                    command.CommandText = @"insert into drug_active_ingredients (drug_id, drug_product_id, amount_per_unit) values 
                    (@drug_id, @id, @amount_per_unit)";
                    await command.ExecuteNonQueryAsync();
                }
                var classParameter = command.Parameters.AddWithValue("@class", System.Data.SqlDbType.VarChar);
                // One row per class string; an empty Classes list inserts no rows.
                foreach (var item in drug.Classes)
                {
                    classParameter.Value = item;
                    command.CommandText = @"insert into drug_product_class (drug_product_id, class) values 
                    (@id, @class)";
                    await command.ExecuteNonQueryAsync();
                }
                // The commit comes before any cache change, so readers of the caches never see a
                // drug product whose insert did not complete.
                await transaction.CommitAsync();
                // All is updated directly but allById through its field; both refer to the same
                // dictionary and list that the static properties expose.
                All.Add(drug);
                allById[drug.ID] = drug;
                // Stock items find their product through ProductSqlRepository, so the new drug
                // product joins its caches too.
                ProductSqlRepository.All.Add(drug);
                ProductSqlRepository.AllById[drug.ID] = drug;
                return new(true, "Success");
            }
            finally
            {
                await reader.DisposeAsync();
            }
        }

        public override async Task<FensatixResponse> UpdateAsync(DrugProduct drug)
        {
            // As in DeleteAsync, an id of 0 throws instead of returning a failure response.
            if (drug.ID == 0)
            {
                throw new Exception("A Valid ID is Required");
            }
            await using SqlConnection newcon = new(FensatixSettings.ConnectionString);
            await using SqlCommand command = newcon.CreateCommand();
            await newcon.OpenAsync();
            SqlTransaction transaction = newcon.BeginTransaction();
            command.Transaction = transaction;
            // This update leaves userass untouched and does not add the branded suffix to the
            // name, unlike SaveAsync.
            command.Parameters.AddWithValue("@name", drug.Name);
            command.Parameters.AddWithValue("@ordr_lvl", drug.OrderLevel);
            command.Parameters.AddWithValue("@optm_qty", drug.OptimumQuantity);
            command.Parameters.AddWithValue("@emgncy_order_level", drug.EmergencyOrderLevel);
            command.Parameters.AddWithValue("@invntry_group", drug.Group);
            command.Parameters.AddWithValue("@is_inctv", drug.IsInactive);
            command.Parameters.AddWithValue("@openingbal", drug.OpeningBalance);
            command.Parameters.AddWithValue("@barcode", drug.Barcode != null ? drug.Barcode : DBNull.Value);
            command.Parameters.AddWithValue("@markup", drug.DefaultMarkUpPercent);
            command.Parameters.AddWithValue("@id", drug.ID);
            command.CommandText = @"update product set product_name = @name, 
				order_level = @ordr_lvl, optimum_quantity = @optm_qty, emergency_order_level = @emgncy_order_level, 
                groupname = @invntry_group, isinactive = @is_inctv, 
				barcode = @barcode, defaultmarkup = @markup, openingbalance = @openingbal where id = @id";
            // ExecuteNonQueryAsync returns the number of rows changed; the drug-specific updates
            // run only when exactly one product row matched, and any other count rolls back.
            if (await command.ExecuteNonQueryAsync() == 1)
            {
                command.Parameters.AddWithValue("@is_branded", drug.IsBranded);
                command.Parameters.AddWithValue("@manufacturer", drug.Manufacturer);
                command.Parameters.AddWithValue("@ma_holder", drug.MAHolder);
                command.Parameters.AddWithValue("@country_manufactured", drug.CountryManufactured);
                command.Parameters.AddWithValue("@dosage_form", drug.DosageForm);
                command.CommandText = @"update drug_product set is_branded = @is_branded, manufacturer = @manufacturer, 
                    ma_holder = @ma_holder, country_manufactured = @country_manufactured, dosage_form = @dosage_form 
                    where product_id = @id";
                await command.ExecuteNonQueryAsync();
                // Child rows are replaced wholesale: all are deleted, then the current lists are
                // inserted. For example, stored ingredients {A, B} with the drug now holding {B,
                // C} end as rows for B and C.
                command.CommandText = "delete from drug_active_ingredients where drug_product_id = @id";
                await command.ExecuteNonQueryAsync();

                command.CommandText = "delete from drug_product_class where drug_product_id = @id";
                await command.ExecuteNonQueryAsync();
                // Added here because this command has not had these parameters before; they are
                // reused across the loop as in SaveAsync.
                SqlParameter drugIdParameter = command.Parameters.Add("@drug_id", System.Data.SqlDbType.Int);
                SqlParameter amountPerUnitParameter = command.Parameters.Add("@amount_per_unit", System.Data.SqlDbType.VarChar);
                foreach (IDrug item in drug.ActiveIngredients)
                {
                    drugIdParameter.Value = item.ID;
                    amountPerUnitParameter.Value = DBNull.Value;
                    command.CommandText = @"insert into drug_active_ingredients (drug_id, drug_product_id, amount_per_unit) values 
                    (@drug_id, @id, @amount_per_unit)";
                    await command.ExecuteNonQueryAsync();
                }
                var classParameter = command.Parameters.AddWithValue("@class", System.Data.SqlDbType.VarChar);
                foreach (var item in drug.Classes)
                {
                    classParameter.Value = item;
                    command.CommandText = @"insert into drug_product_class (drug_product_id, class) values 
                    (@id, @class)";
                    await command.ExecuteNonQueryAsync();
                }
                // The cached objects are not swapped out, so the drug passed in is taken to be the
                // instance already held in All.
                transaction.Commit();
                All.ResetItem(drug);
                return new(true, "Success");
            }
            else
            {
                transaction.Rollback();
                return new(false, "Failure; Attempted to Update More Than 1 Item");
            }
        }

        /// <summary>
        /// Loads every product joined to drug_product, then fills each one's ingredients and
        /// classes with two queries per product. The caches are replaced only when at least one row
        /// came back, so an empty result leaves the old contents in place. Unlike SaveAsync and
        /// DeleteAsync, this does not touch the ProductSqlRepository caches.
        /// </summary>
        public static async Task RefreshAsync()
        {
            await using SqlConnection connection = new(FensatixSettings.ConnectionString);
            await connection.OpenAsync();
            await using SqlCommand command = connection.CreateCommand();
            command.CommandText = @"SELECT id, product_name, order_level, 
		        optimum_quantity, emergency_order_level, groupname, isinactive, created, 
		        userass, defaultmarkup, barcode, is_branded, b.manufacturer, ma_holder, 
				country_manufactured, dosage_form FROM product a inner join drug_product b on a.id = b.product_id";
            SqlDataReader reader = await command.ExecuteReaderAsync();
            try
            {
                List<DrugProduct> products = [];
                while (await reader.ReadAsync())
                {
                    // NULL columns fall back to defaults: order level 10, optimum quantity 20,
                    // emergency order level 2, inactive false, markup 0, barcode null, and empty
                    // strings for the drug text fields.
                    products.Add(new(reader.GetString("product_name"), reader.GetInt32("userass"),
                        reader.GetString("groupname"), 0)
                    {
                        OrderLevel = reader["order_level"] is DBNull ? 10 : reader.GetInt32("order_level"),
                        OptimumQuantity = reader["optimum_quantity"] is DBNull ? 20 : reader.GetInt32("optimum_quantity"),
                        EmergencyOrderLevel = reader["emergency_order_level"] is DBNull ? 2 : reader.GetInt32("emergency_order_level"),
                        IsInactive = reader["isinactive"] is DBNull ? false : reader.GetBoolean("isinactive"),
                        Created = reader.GetDateTime("created"),
                        DefaultMarkUpPercent = reader["defaultmarkup"] is DBNull ? 0 : reader.GetDecimal("defaultmarkup"),
                        Barcode = reader["barcode"] is DBNull ? null : reader.GetString("barcode"),
                        ID = reader.GetInt32("id"),
                        IsBranded = reader.GetBoolean("is_branded"),
                        Manufacturer = reader["manufacturer"] is DBNull ? string.Empty : reader.GetString("manufacturer"),
                        MAHolder = reader["ma_holder"] is DBNull ? string.Empty : reader.GetString("ma_holder"),
                        CountryManufactured = reader["country_manufactured"] is DBNull ? string.Empty : reader.GetString("country_manufactured"),
                        DosageForm = reader["dosage_form"] is DBNull ? string.Empty : reader.GetString("dosage_form")
                    });
                }
                // The product reader is closed before the per-product queries, which reuse the
                // same command and connection.
                await reader.CloseAsync();
                // One parameter serves every product in the loop; only its Value changes.
                SqlParameter IDPar = command.Parameters.Add("@id", System.Data.SqlDbType.Int);
                foreach (DrugProduct item in products)
                {
                    IDPar.Value = item.ID;
                    command.CommandText = "select drug_id, amount_per_unit from drug_active_ingredients where drug_product_id = @id";
                    SqlDataReader reader1 = await command.ExecuteReaderAsync();
                    while (await reader1.ReadAsync())
                    {
                        // First throws when drug_id is not in KnownDrugs, so every stored
                        // ingredient must already be loaded there.
                        item.ActiveIngredients.Add(DrugSqlRepository.KnownDrugs.Where(x => x.ID == reader1.GetInt32("drug_id")).First());
                    }
                    // Each per-product reader is closed before the next query, for the same
                    // single-command reason as above.
                    await reader1.CloseAsync();

                    command.CommandText = "select class from drug_product_class where drug_product_id = @id";
                    SqlDataReader reader2 = await command.ExecuteReaderAsync();
                    while (await reader2.ReadAsync())
                    {
                        item.Classes.Add(reader2.GetString("class"));
                    }
                    await reader2.CloseAsync();
                }
                if (products.Count > 0)
                {
                    // Clearing and refilling keeps the same list and dictionary instances, so
                    // bindings to All stay attached.
                    All.Clear();
                    AllById.Clear();
                    foreach (DrugProduct item in products)
                    {
                        All.Add(item);
                        AllById[item.ID] = item;
                    }
                }
            }
            finally
            {
                await reader.DisposeAsync();
            }
        }
    }
}
