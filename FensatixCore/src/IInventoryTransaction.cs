/*
 * An inventory transaction carrying an observable list of cart items plus a note, other charges
 * and a discount.
 */
using System.Collections.ObjectModel;

namespace Fensatix.Core
{
    public interface IInventoryTransaction : IBusinessTransaction, IBusinessObject
    {
        ObservableCollection<ICartItem> CartItems { get; set; }

        string Note { get; set; }

        decimal OtherCharges { get; set; }

        decimal Discount { get; set; }
    }
}
