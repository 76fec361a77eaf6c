/*
 * Drives the new-drug-product screen as a user would: it is shown on a real form, its private
 * controls are reached by reflection, buttons are clicked until the message list Ui keeps grows,
 * and the saved product, its ingredients, classes and stock are then read back through the
 * repositories.
 */
using System.Reflection;
using Fensatix.Core;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Pharmacy;
using FensatixUI.Controls;
using Xunit;

namespace Fensatix.Tests;

public class DrugProductTests
{
    /// <summary>
    /// Reads a private control of the screen by field name; a renamed field makes the lookup null
    /// and the test fail.
    /// </summary>
    private static T Field<T>(NewDrugProductControl screen, string name) =>
        (T)typeof(NewDrugProductControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(screen);

    /// <summary>
    /// Clicks until a new message appears and checks the newest one, showing it as the failure text
    /// when it differs.
    /// </summary>
    private static void Press(Button button, string message)
    {
        int count = Ui.Messages.Count;
        Ui.Click(button, () => Ui.Messages.Count > count);
        Assert.True(message == Ui.Messages.Last(), Ui.Messages.Last());
    }

    /// <summary>
    /// Hosts the screen on an auto-sized form and shows it; passing a product opens it for editing,
    /// as the second test does.
    /// </summary>
    private static NewDrugProductControl Show(DrugProduct? product = null)
    {
        var screen = new NewDrugProductControl(product);
        var form = new Form { AutoSize = true };
        form.Controls.Add(screen);
        form.Show();
        return screen;
    }

    [Fact]
    public void ADrugProductIsCreatedWithItsIngredientsAndStockedOnlyOnceSaved()
    {
        TestDatabase.Start();
        var screen = Show();

        // Stock cannot be added before the product is saved.
        Press(Field<Button>(screen, "BTNAddInventory"), "Save Current Product First!");
        // A refused save leaves nothing half made: the next one saves the product.
        Press(Field<Button>(screen, "BTNSave"), "Invalid Name!");
        Field<TextBox>(screen, "TBXName").Text = "Augmentin 625mg";
        foreach (var name in new[] { "Amoxicillin", "Clavulanic Acid" })
        {
            // Ingredients are chosen from the drugs the repository already knows.
            Field<ComboBox>(screen, "ConstituentsComboBox").SelectedItem = DrugSqlRepository.KnownDrugs.Single(x => x.Name == name);
            Ui.Click(Field<Button>(screen, "AddConstituentButton"), () => true);
        }
        Field<ComboBox>(screen, "ClassesComboBox").Text = "Antibiotics";
        Ui.Click(Field<Button>(screen, "AddClassButton"), () => true);
        Press(Field<Button>(screen, "BTNSave"), "Success!");
        foreach (var quantity in new[] { 20m, 30m })
        {
            // Each click adds a stock form to the panel; the newest one gets a cost of 10 and the
            // quantity.
            Ui.Click(Field<Button>(screen, "BTNAddInventory"), () => true);
            var item = Field<FlowLayoutPanel>(screen, "FLPItems").Controls.OfType<NewInventoryItemControl>().Last();
            item.CostNumericUpDown.Value = 10;
            item.QuantityNumericUpDown.Value = quantity;
            Press(item.SaveButton, "Success!");
        }

        DrugProductSqlRepository.RefreshAsync().GetAwaiter().GetResult();
        var product = DrugProductSqlRepository.All.Single(x => x.Name == "Augmentin 625mg");
        Assert.Equal(new[] { "Amoxicillin", "Clavulanic Acid" }, product.ActiveIngredients.Select(x => x.Name).OrderBy(x => x));
        Assert.Equal(new[] { "Antibiotics" }, product.Classes);
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        var stock = InventorySqlRepository.All.Where(x => x.Product.ID == product.ID && x.Location.ID == ActivitySession.CurrentSession.Location.ID);
        Assert.Equal(new[] { 20m, 30m }, stock.Select(x => x.QuantityOnHand).OrderBy(x => x));
        // Each stock price is the cost raised by the product's default mark-up: at 25 percent, 10
        // becomes 12.5.
        Assert.All(stock, x => Assert.Equal(10m * (1 + product.DefaultMarkUpPercent / 100), x.UnitPrice));

        // A branded name is stored with its mark, and a second one of that name is refused.
        foreach (var message in new[] { "Success!", "An item with the same name exists!" })
        {
            var branded = Show();
            Field<TextBox>(branded, "TBXName").Text = "Augmentin Duo";
            Field<CheckBox>(branded, "IsBrandedCheckBox").Checked = true;
            Press(Field<Button>(branded, "BTNSave"), message);
        }
    }

    [Fact]
    public void EditingADrugProductUpdatesIt()
    {
        TestDatabase.Start();
        var product = new DrugProduct("Panadol 500mg", ActivitySession.CurrentSession.HostUser.ID, "General") { Manufacturer = "First Maker" };
        Ui.Assert(new DrugProductSqlRepository().SaveAsync(product).GetAwaiter().GetResult());
        var screen = Show(product);

        Field<TextBox>(screen, "ManufacturerTextBox").Text = "Second Maker";
        // Runs the screen's validation, as leaving the box would, before the save.
        screen.ValidateChildren();
        // An edit reports Success without the exclamation mark a new product gets.
        Press(Field<Button>(screen, "BTNSave"), "Success");

        DrugProductSqlRepository.RefreshAsync().GetAwaiter().GetResult();
        Assert.Equal("Second Maker", DrugProductSqlRepository.AllById[product.ID].Manufacturer);
    }
}
