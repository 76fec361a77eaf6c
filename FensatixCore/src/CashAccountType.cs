/*
 * Kinds of cash account; Hand and Bank are aliases sharing CashAtHand's and CashAtBank's values.
 */
namespace Fensatix.Core
{
    public enum CashAccountType
    {
        CashAtHand = 0,
        CashAtBank = 1,
        Asset = 2,
        Liability = 3,
        Equity = 4,
        Income = 5,
        Expense = 6,
        Hand = CashAtHand,
        Bank = CashAtBank
    }
}
