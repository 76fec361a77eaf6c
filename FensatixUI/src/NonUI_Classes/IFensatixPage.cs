using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace FensatixUI.NonUI_Classes;

/// <summary>
/// Represents a base implementation for a Windows Forms control page that supports property change notification and
/// defines asynchronous data loading operations.
/// </summary>
/// <remarks>Derived classes can override <see cref="LoadDataAsync"/> to load data when the page is initially
/// shown and override <see cref="ReloadDataAsync"/> to refresh data without reloading the UI. The <see
/// cref="IsBusy"/> property can be used to indicate when the page is performing a long-running operation, such as
/// loading or refreshing data. Property change notifications are raised when specific properties change, enabling data
/// binding scenarios.</remarks>
public class IFensatixPage : UserControl, INotifyPropertyChanged
{
    protected bool isBusy = false;
    public virtual event PropertyChangedEventHandler? PropertyChanged;

    public virtual Task ReloadDataAsync()
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// The default load just runs the reload, so a page that only overrides ReloadDataAsync gets
    /// the same work on first show and on refresh.
    /// </summary>
    public virtual async Task LoadDataAsync()
    {
        await this.ReloadDataAsync();
    }
    /// <summary>
    /// Returns false and raises no notification when the new value equals the stored one, so
    /// setting the same value twice notifies only once.
    /// </summary>
    protected virtual bool SetProperty<T>(T value,
        ref T storage,
        [CallerMemberName] string propertyName = "")
    {
        if (Equals(storage, value))
            return false;

        storage = value;
        NotifyPropertyChanged(propertyName);

        return true;
    }
    protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// The notification carries the name "IsBusy" through CallerMemberName.
    /// </summary>
    public bool IsBusy { get => this.isBusy; set => SetProperty(value, ref this.isBusy); }
}
