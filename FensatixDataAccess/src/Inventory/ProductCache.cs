/*
 * Caches product lists derived from the product repository: usage rankings, non-drug and active
 * products, and low-stock items at the current session location. Each property getter rebuilds its
 * value only while both the shared isDirty flag and its own flag are set. It then clears its own
 * flag and returns the stored object on later reads. MarkDirty sets every flag, so each property
 * recomputes on its next read; a change of session location alone does not trigger a rebuild.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fensatix.Core;

namespace Fensatix.DataAccess.Inventory
{
    public static class ProductCache
    {
        private static bool isDirty = true; // global invalidation flag

        /// <summary>
        /// Each getter clears only its own flag, so after MarkDirty the properties rebuild
        /// independently, each on its first read.
        /// </summary>
        private static bool featuredDirty = true;
        private static bool top10Dirty = true;
        private static bool nonDrugProductsDirty = true;
        private static bool vitalFewDirty = true;
        private static bool trivialManyDirty = true;
        private static bool activeProductsDirty = true;
        private static bool osDirty = true;

        private static Product? featuredValue;
        private static List<Product> top10Value;
        private static List<Product> nonDrugProductsValue;
        private static IEnumerable<Product> vitalFewValue;
        private static IEnumerable<Product> trivialManyValue;
        private static BindingList<Product> activeProductsValue;
        private static List<Product> osValue;

        public static void MarkDirty()
        {
            isDirty = true;
            featuredDirty = true;
            top10Dirty = true;
            nonDrugProductsDirty = true;
            vitalFewDirty = true;
            trivialManyDirty = true;
            activeProductsDirty = true;
            osDirty = true;
        }

        /// <summary>
        /// Sums UsageIndex over the product's inventory rows at the session's current location.
        /// Each call filters the whole inventory repository, and LINQ ordering evaluates this key
        /// once per product.
        /// </summary>
        static double UsageScore(Product p) =>
            p.GetInventoryItemsByLocation(ActivitySession.CurrentSession.Location.ID)
             .Sum(x => x.UsageIndex);

        public static Product? Featured
        {
            get
            {
                if (isDirty && featuredDirty)
                {
                    // Holds the default value when the repository yields no products.
                    featuredValue = ProductSqlRepository.All.OrderByDescending(UsageScore).FirstOrDefault();
                    featuredDirty = false;
                }

                return featuredValue;
            }
        }

        public static IEnumerable<Product> Top10
        {
            get
            {
                if (isDirty && top10Dirty)
                {
                    top10Value = ProductSqlRepository.All
                        .OrderByDescending(UsageScore)
                        .Take(10)
                        .ToList();

                    top10Dirty = false;
                }

                return top10Value;
            }
        }

        public static IEnumerable<Product> VitalFew
        {
            get
            {
                if (isDirty && vitalFewDirty)
                {
                    // The int cast truncates the count: with 21 products, 0.35 * 21 = 7.35, so the
                    // 7 highest-scoring products are kept.
                    vitalFewValue = ProductSqlRepository.All
                        .OrderByDescending(UsageScore)
                        .Take((int)(0.35 * ProductSqlRepository.All.Count))
                        .ToList();

                    vitalFewDirty = false;
                }

                return vitalFewValue;
            }
        }

        public static IEnumerable<Product> TrivialMany
        {
            get
            {
                if (isDirty && trivialManyDirty)
                {
                    // Ascending order takes the lowest scorers. With 21 products, 0.65 * 21 =
                    // 13.65 gives 13, so with VitalFew's 7 one middle product lands in neither
                    // list.
                    trivialManyValue = ProductSqlRepository.All
                        .OrderBy(UsageScore)
                        .Take((int)(0.65 * ProductSqlRepository.All.Count))
                        .ToList();

                    trivialManyDirty = false;
                }

                return trivialManyValue;
            }
        }

        public static List<Product> NonDrugProducts
        {
            get
            {
                if (isDirty && nonDrugProductsDirty)
                {
                    // A hash set makes each membership check constant time; a product is excluded
                    // when its ID matches any drug product's ID.
                    var drugIDs = DrugProductSqlRepository.All.Select(y => y.ID).ToHashSet();

                    nonDrugProductsValue = ProductSqlRepository.All
                        .Where(x => !drugIDs.Contains(x.ID))
                        .ToList();

                    nonDrugProductsDirty = false;
                }

                return nonDrugProductsValue;
            }
        }

        public static BindingList<Product> ActiveProducts
        {
            get
            {
                if (isDirty && activeProductsDirty)
                {
                    // The BindingList wraps the filtered list. A rebuild creates a new instance,
                    // so controls bound to the earlier one do not see the refreshed products.
                    activeProductsValue = new BindingList<Product>(
                        ProductSqlRepository.All
                            .Where(x => x.IsInactive == false)
                            .ToList()
                    );

                    activeProductsDirty = false;
                }

                return activeProductsValue;
            }
        }

        public static List<Product> OS
        {
            get
            {
                if (isDirty && osDirty)
                {
                    // Keeps products whose on-hand balance at the current location is below
                    // OptimumQuantity, lowest balance first, up to 10. For example, balance 3 with
                    // optimum 10 is kept, while 12 with optimum 10 is not. The balance is computed
                    // in the filter and again for ordering.
                    osValue = ProductSqlRepository.All
                        .Where(x => x.GetCurrentBalanceAtLocation(
                                        ActivitySession.CurrentSession.Location.ID) <
                                    x.OptimumQuantity)
                        .OrderBy(x => x.GetCurrentBalanceAtLocation(
                                        ActivitySession.CurrentSession.Location.ID))
                        .Take(10)
                        .ToList();

                    osDirty = false;
                }

                return osValue;
            }
        }
    }
}
