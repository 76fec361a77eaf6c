using System;
using System.ComponentModel;

namespace Fensatix.Core
{
    /// <summary>
    /// Every business object raises PropertyChanged, so edits can be observed and bound.
    /// </summary>
    public interface IBusinessObject : INotifyPropertyChanged
    {
        /// <summary>
        /// A unique identitifer for the business object.
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// The date and time the business object was created.
        /// </summary>
        DateTime Created { get; set; }

        /// <summary>
        /// The user that this object is associated with. A 0 vakue means the user is not associated to the object.
        /// -1 value means the user was used to get the link to this object.
        /// </summary>
        int AssociatedUser { get; }
    }
}
