using Fensatix.Core;
using Fensatix.DataAccess.Transactions;

namespace FensatixUI.Controls;

/// <summary>
/// The supplier picker of the purchase, order and returns outwards screens. It starts on the
/// default supplier.
/// </summary>
public class SupplierView : UserControl
{
    private readonly Label SupplierLabel = new() { AutoSize = true, Location = new Point(3, 6), Text = "Supplier:" };
    internal readonly ComboBox SupplierComboBox = new()
    {
        Location = new Point(3, 24),
        Size = new Size(330, 23),
        DropDownStyle = ComboBoxStyle.DropDownList,
    };
    private ISupplier supplier = null!;

    public ISupplier Supplier => supplier;

    public SupplierView()
    {
        Size = new Size(340, 54);
        Controls.Add(SupplierLabel);
        Controls.Add(SupplierComboBox);
        SupplierComboBox.SelectedIndexChanged += SupplierComboBox_SelectedIndexChanged;
        ShowSuppliers();
    }

    private void SupplierComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (SupplierComboBox.SelectedItem is ISupplier selected)
        {
            supplier = selected;
        }
    }

    /// <summary>
    /// Goes back to the default supplier.
    /// </summary>
    public void Reset_Selection()
    {
        if (SupplierSqlRepository.All.Count == 0) return;
        SupplierComboBox.SelectedItem = SupplierSqlRepository.Default;
    }

    /// <summary>
    /// Reads the suppliers from the database again, then lists them.
    /// </summary>
    public async Task ReloadData()
    {
        await SupplierSqlRepository.RefreshAsync();
        ShowSuppliers();
    }

    private void ShowSuppliers()
    {
        SupplierComboBox.Items.Clear();
        SupplierComboBox.Items.AddRange(SupplierSqlRepository.All.ToArray());
        Reset_Selection();
    }
}
