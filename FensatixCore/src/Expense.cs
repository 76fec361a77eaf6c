/*
 * An expense account with a number, a description and opening and current balances, created with
 * only a name and the creating user.
 */
namespace Fensatix.Core;

/// <summary>
/// An expense account that payments and write-offs are charged to.
/// </summary>
public class Expense : NamedBusinessObject
{
    private string accountNumber;
    private string description;
    private decimal openingBalance;
    private decimal currentBalance;

    public Expense(string name, int createdBy)
    {
        this.name = name;
        associatedUser = createdBy;
    }

    public string AccountNumber { get => accountNumber; set => SetProperty(value, ref accountNumber); }
    public string Description { get => description; set => SetProperty(value, ref description); }
    public decimal OpeningBalance { get => openingBalance; set => SetProperty(value, ref openingBalance); }
    public decimal CurrentBalance { get => currentBalance; set => SetProperty(value, ref currentBalance); }

    public Expense ShallowCopy()
    {
        // MemberwiseClone copies every field, so the copy's balances and text can then change
        // without touching this instance.
        return (Expense)MemberwiseClone();
    }
}
