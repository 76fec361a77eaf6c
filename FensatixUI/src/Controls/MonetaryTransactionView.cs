using Fensatix.Core;

namespace FensatixUI.Controls;

/// <summary>
/// One monetary transaction shown read-only: its header, its party, the cash account it went
/// through and its amount. For a cash transfer the account is the one paid from and the party the
/// one paid to.
/// </summary>
public class MonetaryTransactionView : TransactionView
{
    public MonetaryTransactionView(MonetaryTransaction transaction) : base(transaction, new Size(420, 320))
    {
        AddRow("Account", transaction.Account?.Name);
        if (!string.IsNullOrWhiteSpace(transaction.Explanation))
            AddRow("Explanation", transaction.Explanation);
        AddRow("Amount", transaction.TotalAmount.ToString("N2"), true);
        // The rows above keep to the top.
        AddFillRow();
    }
}
