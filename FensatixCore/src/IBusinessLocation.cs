using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fensatix.Core
{
    /// <summary>
    /// Has both ID, from IBusinessObject, and LocationID, and this contract does not tie the two
    /// together.
    /// </summary>
    public interface IBusinessLocation : IBusinessObject, INamedBusinessObject, IInactivate
    {
        /// <summary>
        /// The location ID.
        /// </summary>
        int LocationID { get; set; }

        /// <summary>
        /// Settable flag, with no rule on this contract linking it to ContainsInventory.
        /// </summary>
        bool IsStore { get; set; }

        /// <summary>
        /// True means each product in this location has a quantity in this location
        /// </summary>
        bool ContainsInventory { get; set; }
        string Email { get; set; }

        /// <summary>
        /// The country this location lies in.
        /// </summary>
        string Country { get; set; }

        /// <summary>
        /// The city in thhe country the location lies.
        /// </summary>
        string City { get; set; }

        /// <summary>
        /// The house address.
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// The telephone contact for this location
        /// </summary>
        string Phone { get; set; }

        /// <summary>
        /// The user that administers this location.
        /// </summary>
        IApplicationUser Administrator { get; set; }

        /// <summary>
        /// Fetched asynchronously, and returns concrete BusinessLocation objects rather than the
        /// interface.
        /// </summary>
        Task<List<BusinessLocation>> GetChildLocations();
    }
}
