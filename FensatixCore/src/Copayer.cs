using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Fensatix.Core;

public class Copayer : NamedBusinessObject, ICopayer
{
    private string                 email;
    private string                 contact;
    private string                 address;
    private string                 phone;
    /// <summary>
    /// Internal, so only this assembly can change the balance. The list exposed by ItemsCovered can
    /// still be edited in place by any caller.
    /// </summary>
    internal decimal                currentBalance;
    private decimal                openingBalance;
    internal BindingList<ICopayment> itemsCovered;

    public decimal CurrentBalance { get => currentBalance; }
    public BindingList<ICopayment> ItemsCovered { get => itemsCovered; }
    public string Email
    {
        get => email;
        set => SetProperty(value, ref email);
    }

    public string Contact {
        get => contact;
        set => SetProperty(value, ref contact);
    }

    public string Address
    {
        get => address;
        set => SetProperty(value, ref address);
    }

    public string Phone
    {
        get => phone;
        set => SetProperty(value, ref phone);
    }

    /// <summary>
    /// Starts a <see cref="Copayer"/> instance
    /// </summary>
    /// <param name="fullName">Name that represents the copayer</param>
    /// <param name="currentBalance">the current balance of the copayer</param>
    /// <param name="createdBy">user ID of the <see cref="IApplicationUser"/> that created this copayer</param>
    public Copayer(string fullName, decimal currentBalance, int createdBy)
    {
        Name                  = fullName;
        associatedUser        = createdBy;
        // Written straight to the field, so no notification is raised and OpeningBalance stays
        // zero until set separately.
        this.currentBalance   = currentBalance;
        itemsCovered          = new();
    }

    /// <summary>
    /// Retrieve the copayment info for the provided item if the copayer provides in its insurance cover
    /// </summary>
    /// <param name="item">The item to query</param>
    /// <returns>Copayment</returns>
    public Task<ICopayment> Covers(ISaleable item)
    {
        if( item is Inventory inventory )
        {
            // An inventory record is looked up by its product's ID, so its coverage must be
            // registered against the Product, never the inventory record. Matching uses the exact
            // runtime type, so a covered item whose type derives from Product or Service never
            // matches.
            return Task.FromResult(
                itemsCovered.Where(x => x.Item.GetType() == typeof(Product) && x.Item.ID == inventory.Product.ID)
                    .FirstOrDefault());
        }

        if( item is Product product )
        {
            return Task.FromResult(
                itemsCovered.Where(x => x.Item.GetType() == typeof(Product) && x.Item.ID == product.ID)
                    .FirstOrDefault());
        }
        else if( item is Service service )
        {
            return Task.FromResult(
                itemsCovered.Where(x => x.Item.GetType() == typeof(Service) && x.Item.ID == service.ID)
                .FirstOrDefault()
            );
        }

        // Any other kind of saleable, or no match above, gives null. The returned task is already
        // completed and no asynchronous work is done.
        return Task.FromResult(default(ICopayment));
    }

    public decimal OpeningBalance
    {
        get => openingBalance;
        set => SetProperty(value, ref openingBalance);
    }

    /// <summary>
    /// Performs a shallow copy of the class. Meaning only members of a value type are copied.
    /// </summary>
    /// <returns>A shallow copy of the current Copayer object</returns>
    public Copayer ShallowCopy()
    {
        // References are copied as well, so the copy shares the same ItemsCovered list and the
        // original's PropertyChanged subscribers.
        return (Copayer)this.MemberwiseClone();
    }
}
