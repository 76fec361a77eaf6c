/*
 * Pairs a business object with the percentage of it that is covered, and raises PropertyChanged
 * through its own SetProperty. Equality and hashing depend only on the covered item's runtime type
 * and ID. Two copayments for the same item therefore compare equal whatever their percentages.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core;

/// <summary>
/// This class decides how much the copayment covers
/// </summary>
public class Copayment : ICopayment, IEquatable<Copayment>
{
    protected IBusinessObject item;
    protected decimal copayPercent;
    public IBusinessObject Item
    {
        get => item;
        set => SetProperty(value, ref item);
    }

    public decimal PercentageCovered
    {
        get => copayPercent;
        set => SetProperty(value, ref copayPercent);
    }

    public Copayment(IBusinessObject _item, decimal percentCoverage)
    {
        // The item goes straight to the field, and the percentage goes through the setter before
        // any handler can subscribe, so nothing is raised.
        item              = _item;
        PercentageCovered = percentCoverage;
    }

    /// <summary>
    /// Object.Equals handles null on either side and then calls the value's own Equals. Boxed
    /// decimals compare by value; reference types without an override compare by reference.
    /// </summary>
    protected bool SetProperty<T>(T value, ref T storage, [CallerMemberName] String propertyName = "")
    {
        if( Object.Equals(storage, value) )
        {
            return false;
        }

        storage = value;
        this.NotifyPropertyChanged(propertyName);
        return true;
    }
    #region INotifyPropertyChanged Implementation
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    /// <summary>
    /// Performs a shallow copy of the class. Meaning only members of a value type are copied.
    /// </summary>
    /// <returns>A shallow copy of the current Copayment object</returns>
    public Copayment ShallowCopy()
    {
        // The clone shares the item reference and the PropertyChanged subscribers with the
        // original.
        return (Copayment)this.MemberwiseClone();
    }

    public bool Equals(Copayment other)
    {
        // Only the covered items' types are compared, not the Copayment types. Item must be
        // non-null on both sides.
        if(other != null && Item.GetType() == other.Item.GetType())
            return Item.ID.Equals(other.Item.ID);
        return false;
    }

    public override int GetHashCode()
    {
        // Uses the item ID alone, so copayments that Equals treats as equal share a hash.
        return item.ID.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if(obj != null)
        {
            var current = obj as Copayment;
            if(current != null)
                return Equals(current);
        }
        return false;
    }
}
