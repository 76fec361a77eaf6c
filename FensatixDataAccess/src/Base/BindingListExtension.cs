using System.ComponentModel;

namespace Fensatix.DataAccess;

/// <summary>
/// Lets the repositories' caches tell bound views that an item changed or was swapped.
/// </summary>
public static class BindingListExtension
{
    /// <summary>
    /// Raises ItemChanged for the entry equal to item; an item not in the list raises nothing.
    /// </summary>
    public static void ResetItem<T>(this BindingList<T> list, T item)
    {
        int index = list.IndexOf(item);
        if (index >= 0)
            list.ResetItem(index);
    }

    /// <summary>
    /// Puts newItem where oldItem stands; the list is unchanged when oldItem is not in it.
    /// </summary>
    public static void Replace<T>(this BindingList<T> list, T oldItem, T newItem)
    {
        int index = list.IndexOf(oldItem);
        if (index >= 0)
            list[index] = newItem;
    }
}
