/*
 * A shop, store or clinic with contact details, an administrator and two flags: whether it is a
 * store and whether it holds inventory. The constructor writes its fields directly, and every
 * later change goes through the base SetProperty by way of the properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fensatix.Core;

/// <summary>
/// A place where business is done: a shop, a store or a clinic. LocationID is the parent location
/// it was created under; ID is its own.
/// </summary>
public class BusinessLocation : NamedBusinessObject, IBusinessLocation
{
    private int locationID;
    private bool isStore;
    private bool containsInventory;
    private string email;
    private string phone;
    private string address;
    private string city;
    private string country;
    private IApplicationUser administrator;

    /// <summary>
    /// createdBy is kept in the inherited associatedUser field as the creating user's ID, and name
    /// goes to the inherited name field.
    /// </summary>
    public BusinessLocation(string name, IApplicationUser administrator, int createdBy, int locationID)
    {
        this.name = name;
        this.administrator = administrator;
        associatedUser = createdBy;
        this.locationID = locationID;
    }

    public int LocationID { get => locationID; set => SetProperty(value, ref locationID); }
    public bool IsStore { get => isStore; set => SetProperty(value, ref isStore); }
    /// <summary>
    /// Nothing here ties ContainsInventory to IsStore; each flag is set on its own.
    /// </summary>
    public bool ContainsInventory { get => containsInventory; set => SetProperty(value, ref containsInventory); }
    public string Email { get => email; set => SetProperty(value, ref email); }
    public string Phone { get => phone; set => SetProperty(value, ref phone); }
    public string Address { get => address; set => SetProperty(value, ref address); }
    public string City { get => city; set => SetProperty(value, ref city); }
    public string Country { get => country; set => SetProperty(value, ref country); }
    /// <summary>
    /// The location holds the administrator as a user object, not as an ID, and the property can
    /// replace it after construction.
    /// </summary>
    public IApplicationUser Administrator { get => administrator; set => SetProperty(value, ref administrator); }

    public Task<List<BusinessLocation>> GetChildLocations()
    {
        throw new NotImplementedException();
    }
}
