/*
 * Builds an editor for one Inventory record and a button that stores it through
 * InventorySqlRepository. Every field is two-way bound to the record, so each edit is written
 * straight into it. A new record (ID 0) gets its defaults from the product before the bindings are
 * added, so the boxes open on those defaults. Changing the cost or the mark-up recomputes the
 * price box, and its binding then writes UnitPrice too.
 */
using Fensatix.Core;
using Fensatix.DataAccess.Inventory;

namespace FensatixUI.Controls;

/// <summary>
/// One stock item of a drug product at the session's location: its batch, dates, prices and shelf,
/// bound to the item and saved through InventorySqlRepository. The quantity is the opening stock of
/// a new item; an update leaves the stock alone, so it is locked once the item is saved.
/// </summary>
public class NewInventoryItemControl : UserControl
{
    private readonly Fensatix.Core.Inventory item;
    internal readonly TextBox BatchTextBox = new();
    internal readonly DateTimePicker ExpiryDatePicker = new() { Format = DateTimePickerFormat.Short };
    internal readonly ComboBox UnitComboBox = new();
    internal readonly NumericUpDown CostNumericUpDown = Money();
    internal readonly NumericUpDown MarkUpNumericUpDown = Money();
    internal readonly NumericUpDown PriceNumericUpDown = Money();
    internal readonly NumericUpDown WholesaleNumericUpDown = Money();
    internal readonly NumericUpDown QuantityNumericUpDown = Money();
    internal readonly ComboBox ShelfComboBox = new();
    internal readonly Button SaveButton = new() { Text = "Save Item", AutoSize = true };

    public NewInventoryItemControl(DrugProduct product, Fensatix.Core.Inventory inventory)
    {
        item = inventory;
        // ID 0 marks a record not yet stored. UnitOfSale is filled in only when it is null; the
        // mark-up and expiry are always overwritten.
        if (item.ID == 0)
        {
            item.MarkUp = product.DefaultMarkUpPercent;
            item.ExpiryDate = DateTime.Today.AddYears(1);
            item.UnitOfSale ??= "Pieces";
        }
        // The lists come from the repository's loaded collections. The boxes still accept typed
        // text, because they keep the default DropDown style and are bound on Text.
        UnitComboBox.Items.AddRange(InventorySqlRepository.Units.ToArray());
        ShelfComboBox.Items.AddRange(InventorySqlRepository.Shelves.ToArray());

        // OnPropertyChanged writes each change to the record at once rather than on leaving the
        // box, so a save right after typing sees the new value.
        BatchTextBox.DataBindings.Add("Text", item, "BatchNo", true, DataSourceUpdateMode.OnPropertyChanged);
        ExpiryDatePicker.DataBindings.Add("Value", item, "ExpiryDate", true, DataSourceUpdateMode.OnPropertyChanged);
        UnitComboBox.DataBindings.Add("Text", item, "UnitOfSale", true, DataSourceUpdateMode.OnPropertyChanged);
        CostNumericUpDown.DataBindings.Add("Value", item, "UnitCost", true, DataSourceUpdateMode.OnPropertyChanged);
        MarkUpNumericUpDown.DataBindings.Add("Value", item, "MarkUp", true, DataSourceUpdateMode.OnPropertyChanged);
        PriceNumericUpDown.DataBindings.Add("Value", item, "UnitPrice", true, DataSourceUpdateMode.OnPropertyChanged);
        WholesaleNumericUpDown.DataBindings.Add("Value", item, "WholesalePrice", true, DataSourceUpdateMode.OnPropertyChanged);
        QuantityNumericUpDown.DataBindings.Add("Value", item, "QuantityOnHand", true, DataSourceUpdateMode.OnPropertyChanged);
        ShelfComboBox.DataBindings.Add("Text", item, "Shelf", true, DataSourceUpdateMode.OnPropertyChanged);
        QuantityNumericUpDown.Enabled = item.ID == 0;

        // The selling price follows the cost and mark-up, and can still be typed over.
        CostNumericUpDown.ValueChanged += (_, _) => PriceNumericUpDown.Value = CostNumericUpDown.Value * (1 + MarkUpNumericUpDown.Value / 100);
        // Example: cost 200 and mark-up 25 give 200 × (1 + 25/100) = 250. The mark-up is read as a
        // percent.
        MarkUpNumericUpDown.ValueChanged += (_, _) => PriceNumericUpDown.Value = CostNumericUpDown.Value * (1 + MarkUpNumericUpDown.Value / 100);
        SaveButton.Click += SaveButton_Click;

        // The fields wrap to the width the product screen gives the item.
        var layout = new FlowLayoutPanel { Dock = DockStyle.Fill };
        (string, Control)[] fields =
        [
            ("Batch", BatchTextBox), ("Expiry", ExpiryDatePicker), ("Unit", UnitComboBox), ("Cost", CostNumericUpDown),
            ("Mark-up %", MarkUpNumericUpDown), ("Price", PriceNumericUpDown), ("Wholesale", WholesaleNumericUpDown),
            ("Quantity", QuantityNumericUpDown), ("Shelf", ShelfComboBox)
        ];
        // Each field becomes a small top-down panel with its caption above its control, and these
        // cells flow into the outer panel.
        foreach (var (label, control) in fields)
        {
            control.Width = 90;
            var cell = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            cell.Controls.Add(new Label { Text = label, AutoSize = true });
            cell.Controls.Add(control);
            layout.Controls.Add(cell);
        }
        layout.Controls.Add(SaveButton);
        Controls.Add(layout);
        Height = 290;
    }

    /// <summary>
    /// Every numeric box, the quantity included, has two decimal places and a ceiling of
    /// 100,000,000. The minimum stays at the NumericUpDown default of zero.
    /// </summary>
    private static NumericUpDown Money() => new() { DecimalPlaces = 2, Maximum = 100000000 };

    /// <summary>
    /// As an async void handler, the try block keeps a failed save from escaping to the UI thread;
    /// the failure is shown in a message box instead.
    /// </summary>
    private async void SaveButton_Click(object? sender, EventArgs e)
    {
        try
        {
            var repository = new InventorySqlRepository();
            // ID 0 chooses an insert and any other ID an update. A refused save shows the
            // repository's own message rather than throwing.
            var response = item.ID == 0 ? await repository.SaveAsync(item) : await repository.UpdateAsync(item);
            MessageBox.Show(response.Status ? "Success!" : response.Response, "Galrirex Says: ");
            // This is evaluated again after the save, so the quantity box locks once the record
            // carries an ID and stays open while the ID is still 0.
            QuantityNumericUpDown.Enabled = item.ID == 0;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message + ": Failed", "Galrirex Says: ");
        }
    }
}
