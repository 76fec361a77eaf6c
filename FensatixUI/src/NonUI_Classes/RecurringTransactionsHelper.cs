using Fensatix.Core;
using Fensatix.DataAccess.Transactions.Inventory;

namespace FensatixUI.NonUI_Classes
{
    public static class RecurringTransactionsHelper
    {
        private static System.Windows.Forms.Timer timer;
        private static DateTime lastTick = DateTime.Now;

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
        /// Polls once a minute and acts on the first tick at or after 12:00, raising a new sale for
        /// every active recurring sale. Ticks come a little later than a minute apart, so the
        /// 12:00 minute itself may get none.
        /// </summary>
        async static void Timer_Tick(object? sender, System.EventArgs? e)
        {
            DateTime previousTick = lastTick;
            lastTick = DateTime.Now;
            if (previousTick < DateTime.Today.AddHours(12) && lastTick >= DateTime.Today.AddHours(12))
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
