using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core;

/// <summary>
/// Base for persisted objects. Identity is the concrete type plus ID, and every setter goes through
/// SetProperty so bound views hear of changes.
/// </summary>
public abstract class BusinessObject : IBusinessObject, IEquatable<BusinessObject>
{
    private static readonly Type typeCache = typeof(BusinessObject);
    /// <summary>
    /// Shared by all instances and subclasses, so each property name gets one
    /// PropertyChangedEventArgs that is reused instead of allocated on every change.
    /// </summary>
    private static readonly Dictionary<string, PropertyChangedEventArgs> eventArgsCache = new();

    #region Public Fields
    protected int                          id;
    protected int                          associatedUser;
    protected DateTime                     created          = DateTime.Now;
    #endregion
    #region Public Properties
    /// <summary>
    /// Will mark an object as saved if true otherwise unsaved.  To be used initially with TableGateway saves
    /// </summary>
    private bool saved;
    public bool Saved
    {
        get => saved;
        set => SetProperty(value, ref saved);
    }
    public int ID
    {
        get => id;
        set => SetProperty(value, ref id);
    }

    public DateTime Created
    {
        get => created;
        set => SetProperty(value, ref created);
    }

    public int AssociatedUser => associatedUser;
    #endregion
    #region Helper Method
    /// <summary>
    /// Update value of a backing field property 
    /// </summary>
    /// <typeparam name="T">This is the type of the value</typeparam>
    /// <param name="value">This is the value of the property</param>
    /// <param name="storage">The object that is the backing field of the property</param>
    /// <param name="propertyName">The name of the property</param>
    /// <returns>true if value is different else false</returns>
    protected bool SetProperty<T>(T value, ref T storage, [CallerMemberName] string propertyName = "")
    {
        // An equal value returns false and raises nothing, so assigning the same value never
        // notifies.
        if( EqualityComparer<T>.Default.Equals(storage, value) )
        {
            return false;
        }

        storage = value;
        NotifyPropertyChanged(propertyName);
        return true;
    }
    #endregion

    #region Object Empty Implementations
    public override bool Equals(object obj)
    {
        return Equals(obj as BusinessObject);
    }

    public override int GetHashCode()
    {
        // The hash uses only ID, so an object whose ID changes while it is a dictionary key or in
        // a hash set can no longer be found there.
        return ID.GetHashCode();
    }

    public override string ToString()
    {
        return $"{typeCache.Name}: {ID}";
    }
    #endregion

    #region IEquatable Implementation
    public bool Equals(BusinessObject other)
    {
        // Objects of different concrete types never compare equal, even with the same ID. Two
        // unsaved objects of one type both have ID 0 and do compare equal.
        if(other != null && other.GetType() == GetType())
        {
            return ID.Equals(other.ID);
        }
        return false;
    }

    public static bool operator ==(BusinessObject left, BusinessObject right)
    {
        // Checked first, so two nulls are equal and the same reference is equal without calling
        // Equals.
        if (ReferenceEquals(left, right))
            return true;

        if (left is null || right is null)
            return false;

        return left.Equals(right);
    }

    public static bool operator !=(BusinessObject left, BusinessObject right)
    {
        return !(left == right);
    }
    #endregion

    #region INotifyPropertyChanged Implementation
    /// <summary>
    /// Event signature for when the value of a property changes
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Event that will handle the actual update of the UI to show the current values of a property source
    /// </summary>
    /// <param name="propertyName">The property who changed</param>
    protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if( !eventArgsCache.TryGetValue(propertyName, out PropertyChangedEventArgs args) )
        {
            args = new PropertyChangedEventArgs(propertyName);
            eventArgsCache[propertyName] = args;
        }
        PropertyChanged?.Invoke(this, args);
    }
    #endregion
}
