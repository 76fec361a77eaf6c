/*
 * Holds a read-only summary of a set of sales: count, total, profit and the sales themselves. Each
 * figure is kept exactly as the caller passes it and is never checked against the sequence, which
 * is stored by reference rather than materialized.
 */
namespace Fensatix.Core;

public class SaleTransactionReport : ITransactionReport<Sale>
{
    private readonly int numberOfTransactions;
    private readonly decimal totalOfTransactions;
    private readonly decimal profit;
    private readonly IEnumerable<Sale> transactions;

    public SaleTransactionReport(
        int numberOfTransactions,
        decimal totalOfTransactions,
        decimal profit,
        IEnumerable<Sale> transactions)
    {
        this.numberOfTransactions = numberOfTransactions;
        this.totalOfTransactions = totalOfTransactions;
        this.profit = profit;
        this.transactions = transactions;
    }

    public int NumberOfTransactions => numberOfTransactions;
    public decimal TotalOfTransactions => totalOfTransactions;
    public decimal Profit => profit;
    public IEnumerable<Sale> Transactions => transactions;

}
