/*
 * Holds the figures and lists a sales dashboard shows: cash, sales totals by period, credit and
 * stock values, recent receipts and top-performing rankings. Every property setter goes through
 * SetProperty, which stores a new value and raises PropertyChanged only when it differs from the
 * old one, so bound views refresh per changed property. The model computes nothing itself; callers
 * fill it, and list values arrive as SummaryItem header and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core
{
    public class SummaryModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Cash, sales, credit and stock totals all start at zero until a caller sets them.
        /// </summary>
        private decimal _totalCash;
        private decimal _cashAtHand;
        private decimal _cashAtBank;
        /// <summary>
        /// Collections start empty rather than null so bindings can enumerate them before any data
        /// is loaded; items added to them raise CollectionChanged, not PropertyChanged.
        /// </summary>
        private ObservableCollection<SummaryItem> todaySalesByLocation = new ObservableCollection<SummaryItem>();
        private ObservableCollection<SummaryItem> thisWeekSalesByDay = new ObservableCollection<SummaryItem>();
        private ObservableCollection<SummaryItem> thisMonthSalesByDate = new ObservableCollection<SummaryItem>();
        private ObservableCollection<SummaryItem> thisYearSalesByMonth = new ObservableCollection<SummaryItem>();
        /// <summary>
        /// Recent receipts are kept as Receipt objects rather than as summary rows.
        /// </summary>
        private ObservableCollection<Receipt> recentTransactions = new ObservableCollection<Receipt>();
        private ObservableCollection<SummaryItem> topPerformingProductByAmount = new ObservableCollection<SummaryItem>();
        /// <summary>
        /// The ranking sequences start as empty arrays for the same reason; they are plain
        /// sequences, so a new ranking must be assigned as a whole to raise a notification.
        /// </summary>
        private IEnumerable<SummaryItem> topPerformingHour = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingday = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingMonth = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingProductByQuantity = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingProductGroup = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingSalesperson = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingExpense = Array.Empty<SummaryItem>();
        private IEnumerable<SummaryItem> topPerformingCustomer = Array.Empty<SummaryItem>();
        private decimal _thisyearsales;
        private decimal _thismonthsales;
        private decimal _thisweeksales;
        private decimal _pendingsales;
        private decimal _todaycollections;
        private decimal _todaycredits;
        private decimal _totalCredits;
        private int _creditorCount;
        private int _customerCount;
        private decimal _customerDeposits;
        private decimal _todaymargin;
        private ObservableCollection<SummaryItem> stockValueByLocation = new ObservableCollection<SummaryItem>();
        private decimal _unpaidpurchases;
        private decimal _stockvalueAtCost;
        private decimal _stockvalueAtSale;
        private int _itemscount;

        /// <summary>
        /// Each setter passes the property's own name through CallerMemberName, so renaming a
        /// property also renames its notification.
        /// </summary>
        public decimal TotalCash { get => _totalCash; set => SetProperty(value, ref _totalCash); }
        public decimal CashAtHand { get => _cashAtHand; set => SetProperty(value, ref _cashAtHand); }
        public decimal CashAtBank { get => _cashAtBank; set => SetProperty(value, ref _cashAtBank); }
        public decimal ThisYearSales { get => _thisyearsales; set => SetProperty(value, ref _thisyearsales); }
        public decimal ThisMonthSales { get => _thismonthsales; set => SetProperty(value, ref _thismonthsales); }
        public decimal ThisWeekSales { get => _thisweeksales; set => SetProperty(value, ref _thisweeksales); }
        public decimal PendingSales { get => _pendingsales; set => SetProperty(value, ref _pendingsales); }
        public int ItemsCount { get => _itemscount; set => SetProperty(value, ref _itemscount); }
        public int CustomerCount { get => _customerCount; set => SetProperty(value, ref _customerCount); }
        public int CreditorCount { get => _creditorCount; set => SetProperty(value, ref _creditorCount); }
        public decimal StockValueAtCost { get => _stockvalueAtCost; set => SetProperty(value, ref _stockvalueAtCost); }
        public decimal StockValueAtSale { get => _stockvalueAtSale; set => SetProperty(value, ref _stockvalueAtSale); }
        /// <summary>
        /// Collections compare by reference here: assigning a new ObservableCollection with the
        /// same contents still raises PropertyChanged, while assigning the same instance does not.
        /// </summary>
        public ObservableCollection<SummaryItem> StockValueByLocation { get => stockValueByLocation; set => SetProperty(value, ref stockValueByLocation); }
        public decimal UnpaidPurchases { get => _unpaidpurchases; set => SetProperty(value, ref _unpaidpurchases); }
        public decimal TodayCollections { get => _todaycollections; set => SetProperty(value, ref _todaycollections); }
        public decimal TodayCredits { get => _todaycredits; set => SetProperty(value, ref _todaycredits); }
        public decimal TotalCredits { get => _totalCredits; set => SetProperty(value, ref _totalCredits); }
        public decimal CustomerDeposits { get => _customerDeposits; set => SetProperty(value, ref _customerDeposits); }
        public decimal TodayMargin { get => _todaymargin; set => SetProperty(value, ref _todaymargin); }
        public ObservableCollection<SummaryItem> TodaySalesByLocation { get => todaySalesByLocation; set => SetProperty(value, ref todaySalesByLocation); }
        public ObservableCollection<SummaryItem> ThisWeekSalesByDay { get => thisWeekSalesByDay; set => SetProperty(value, ref thisWeekSalesByDay); }
        public ObservableCollection<SummaryItem> ThisMonthSalesByDate { get => thisMonthSalesByDate; set => SetProperty(value, ref thisMonthSalesByDate); }
        public ObservableCollection<SummaryItem> ThisYearSalesByMonth { get => thisYearSalesByMonth; set => SetProperty(value, ref thisYearSalesByMonth); }
        public IEnumerable<SummaryItem> TopPerformingHour { get => topPerformingHour; set => SetProperty(value, ref topPerformingHour); }
        public IEnumerable<SummaryItem> TopPerformingday { get => topPerformingday; set => SetProperty(value, ref topPerformingday); }
        public IEnumerable<SummaryItem> TopPerformingMonth { get => topPerformingMonth; set => SetProperty(value, ref topPerformingMonth); }
        public IEnumerable<SummaryItem> TopPerformingProductByQuantity { get => topPerformingProductByQuantity; set => SetProperty(value, ref topPerformingProductByQuantity); }
        /// <summary>
        /// Product-by-amount is the one ranking held as an ObservableCollection, so it can be
        /// updated in place while the other rankings must be replaced.
        /// </summary>
        public ObservableCollection<SummaryItem> TopPerformingProductByAmount { get => topPerformingProductByAmount; set => SetProperty(value, ref topPerformingProductByAmount); }
        public IEnumerable<SummaryItem> TopPerformingProductGroup { get => topPerformingProductGroup; set => SetProperty(value, ref topPerformingProductGroup); }
        public IEnumerable<SummaryItem> TopPerformingSalesperson { get => topPerformingSalesperson; set => SetProperty(value, ref topPerformingSalesperson); }
        public IEnumerable<SummaryItem> TopPerformingExpense { get => topPerformingExpense; set => SetProperty(value, ref topPerformingExpense); }
        public IEnumerable<SummaryItem> TopPerformingCustomer { get => topPerformingCustomer; set => SetProperty(value, ref topPerformingCustomer); }
        public ObservableCollection<Receipt> RecentTransactions { get => recentTransactions; set => SetProperty(value, ref recentTransactions); }
        /// <summary>
        /// Raised once per changed property, carrying that property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes handlers synchronously on the caller's thread; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Returns true only when it stored a new value. Object.Equals handles null on either side,
        /// so null over null counts as no change. For decimals equality ignores scale, so setting
        /// 5.00 over 5.0 keeps the old value and raises nothing.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T storage, [CallerMemberName] string propertyName = "")
        {
            if (Object.Equals(storage, value) == true)
            {
                return false;
            }
            else
            {
                // Storage is updated before notifying so handlers that read the property see the
                // new value.
                storage = value;
                NotifyPropertyChanged(propertyName);
                return true;
            }
        }
    }
    /// <summary>
    /// One row of a breakdown or ranking list: a text label and its amount.
    /// </summary>
    public class SummaryItem
    {
        public string Header { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// Values are stored as given; nothing checks for a null header or a negative value.
        /// </summary>
        public SummaryItem(string header, decimal value)
        {
            Header = header;
            Value = value;
        }
    }
}
