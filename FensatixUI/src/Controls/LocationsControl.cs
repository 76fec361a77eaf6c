/*
 * Keeps the chosen source and destination locations of a transfer in two fields. Each combo box's
 * SelectedIndexChanged handler sets its field from the selected item, and the public properties
 * expose the fields. ReloadData refills both lists with the locations that hold inventory and then
 * leaves both boxes unselected, as the Load handler and Reset_Selection also do.
 */
using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace FensatixUI.Controls;

public partial class LocationsControl : UserControl
{
    private BusinessLocation? fromLocation;
    private BusinessLocation? toLocation;

    public BusinessLocation? SourceLocation
    {
        get
        {
            return fromLocation;
        }
        set
        {
            fromLocation = value;
        }
    }

    public BusinessLocation? DestinationLocation
    {
        get
        {
            return toLocation;
        }
        set
        {
            toLocation = value;
        }
    }

    /// <summary>
    /// An index of -1 leaves the box with no selected item.
    /// </summary>
    public void Reset_Selection()
    {
        fromLocationComboBox.SelectedIndex = -1;
        toLocationcomboBox.SelectedIndex = -1;
    }

    public LocationsControl()
    {
        InitializeComponent();
    }

    private void LocationsControl_Load(object? sender, EventArgs e)
    {
        this.Reset_Selection();
    }

    private void fromLocationComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        fromLocation = (BusinessLocation?)fromLocationComboBox.SelectedItem;
    }

    private void toLocationcomboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        toLocation = (BusinessLocation?)toLocationcomboBox.SelectedItem;
    }

    /// <summary>
    /// The repository is refreshed before the lists are rebuilt, so the lists reflect what it now
    /// holds.
    /// </summary>
    public async Task ReloadData()
    {
        await BusinessLocationSqlRepository.RefreshAsync();

        fromLocationComboBox.Items.Clear();
        toLocationcomboBox.Items.Clear();
        // Clearing drops the selection without raising SelectedIndexChanged, so the locations go too.
        SourceLocation = null;
        DestinationLocation = null;

        // Only locations with ContainsInventory set are offered, and both boxes get the same
        // candidates.
        fromLocationComboBox.Items.AddRange(BusinessLocationSqlRepository.All.Where(x => x.ContainsInventory).ToArray());
        toLocationcomboBox.Items.AddRange(BusinessLocationSqlRepository.All.Where(x => x.ContainsInventory).ToArray());

        this.Reset_Selection();
    }
}
