using Fensatix.Core;
using Fensatix.DataAccess.Transactions.Inventory;

namespace FensatixUI.NonUI_Classes
{
    public static class RecurringTransactionsHelper
    {
        private static System.Windows.Forms.Timer timer;

        /// <summary>
        /// Runs the first time the class is touched, so calling Register is enough to start the
        /// timer.
        /// </summary>
        static RecurringTransactionsHelper()
        {
            timer = new System.Windows.Forms.Timer();
            timer.Tick += Timer_Tick;
            timer.Interval = 60000; // 60000 milliseconds = 1 minute
            timer.Start();
        }

        /// <summary>
        /// Polls once a minute and acts only during the 12:00 minute, raising a new sale for every
        /// active recurring sale.
        /// </summary>
        async static void Timer_Tick(object? sender, System.EventArgs? e)
        {
            if (DateTime.Now.Hour == 12 && DateTime.Now.Minute == 0)
            {
                var recurringTransactions = await RecurringSaleSqlRepository.GetActiveAsync(FensatixSettings.ConnectionString);

                foreach (var item in recurringTransactions)
                {
                    await RecurringSaleSqlRepository.RaiseNew(item.Sale);
                }
            }
        }

        public static int Register()
        {
            return timer.Interval;
        }
    }
}
