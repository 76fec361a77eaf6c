using Fensatix.Core;
using Fensatix.DataAccess.Transactions;

namespace FensatixUI.Controls;

/// <summary>
/// The customer picker of the sales and returns screens. It starts on the default customer.
/// </summary>
public class CustomerView : UserControl
{
    private readonly Label CustomerLabel = new() { AutoSize = true, Location = new Point(3, 6), Text = "Customer:" };
    internal readonly ComboBox CustomerComboBox = new()
    {
        Location = new Point(3, 24),
        Size = new Size(330, 23),
        DropDownStyle = ComboBoxStyle.DropDownList,
    };
    private IClient customer = null!;

    public IClient Customer => customer;

    public event EventHandler? CustomerChanged;

    public CustomerView()
    {
        Size = new Size(340, 54);
        Controls.Add(CustomerLabel);
        Controls.Add(CustomerComboBox);
        CustomerComboBox.SelectedIndexChanged += CustomerComboBox_SelectedIndexChanged;
        LoadFreshData();
    }

    private void CustomerComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (CustomerComboBox.SelectedItem is IClient selected)
        {
            customer = selected;
            CustomerChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Goes back to the default customer.
    /// </summary>
    public void Reset_Selection()
    {
        if (ClientSqlRepository.All.Count == 0) return;
        CustomerComboBox.SelectedItem = ClientSqlRepository.Default;
    }

    /// <summary>
    /// Lists the customers already loaded.
    /// </summary>
    public void LoadFreshData()
    {
        CustomerComboBox.Items.Clear();
        CustomerComboBox.Items.AddRange(ClientSqlRepository.All.ToArray());
        Reset_Selection();
    }

    /// <summary>
    /// Reads the customers from the database again, then lists them.
    /// </summary>
    public async Task ReloadData()
    {
        await ClientSqlRepository.RefreshAsync();
        LoadFreshData();
    }
}
