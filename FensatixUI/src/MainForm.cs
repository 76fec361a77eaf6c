/*
 * The main window fills the primary screen's working area and builds a menu in which every entry
 * constructs a fresh screen. The cart screens each get a new customer, supplier or locations
 * picker, and the Transactions submenu opens a TransactionsPage set to one transaction type. New
 * Drug Product opens in its own modal window. Open disposes the screen currently showing, docks
 * the new one and awaits its ReloadDataAsync, reporting any failure in a message box.
 */
using Fensatix.Core;
using FensatixUI.Controls;
using FensatixUI.NonUI_Classes;
using FensatixUI.Pages;

namespace FensatixUI;

/// <summary>
/// The main window: one menu whose entries open the screens into the client area.
/// </summary>
public class MainForm : Form
{
    private readonly Panel ClientPanel = new() { Dock = DockStyle.Fill };

    public MainForm()
    {
        // This reads the current session, so a session must be open before the form is built.
        Text = $"Fensatix: {ActivitySession.CurrentSession.HostUser.Name} at {ActivitySession.CurrentSession.Location.Name}";
        Bounds = Screen.PrimaryScreen.WorkingArea;
        WindowState = FormWindowState.Maximized;

        var menu = new MenuStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
        var transactions = new ToolStripMenuItem("Transactions");
        // Each pair gives a menu label and the transaction type its page lists. The lambda
        // captures the loop's own variable, so every entry keeps its own type.
        foreach (var (label, type) in new (string, Type)[]
        {
            ("Sales Invoices", typeof(Sale)), ("Receipts", typeof(Receipt)), ("Returns Inwards", typeof(ReturnsIn)),
            ("Purchases", typeof(Purchase)), ("Returns Outwards", typeof(ReturnsOut)), ("Write Off", typeof(Adjustment)),
            ("Orders", typeof(PurchaseOrder)), ("Inventory Transfers", typeof(InventoryTransfer)), ("Refunds", typeof(CustomerPayment)),
            ("Expenses", typeof(ExpensePayment)), ("Supplier Payments", typeof(SupplierPayment)), ("Cash Transfer", typeof(CashTransfer))
        })
            transactions.DropDownItems.Add(label, null, (_, _) => Open(new TransactionsPage { TransactionType = type }));

        menu.Items.AddRange(new ToolStripItem[]
        {
            new ToolStripMenuItem("Sales Invoice", null, (_, _) => Open(new SaleControl(new CustomerView(), null))),
            new ToolStripMenuItem("Purchase", null, (_, _) => Open(new PurchaseControl(new SupplierView(), null))),
            new ToolStripMenuItem("Purchase Order", null, (_, _) => Open(new OrderControl(new SupplierView(), null))),
            new ToolStripMenuItem("Returns Inwards", null, (_, _) => Open(new ReturnsInControl(new CustomerView(), null))),
            new ToolStripMenuItem("Returns Outwards", null, (_, _) => Open(new ReturnsOutControl(new SupplierView(), null))),
            new ToolStripMenuItem("Stores Receiving Voucher", null, (_, _) => Open(new SrvControl(null))),
            new ToolStripMenuItem("Inventory Transfer", null, (_, _) => Open(new InventoryTransferControl(new LocationsControl(), null))),
            new ToolStripMenuItem("New Drug Product", null, (_, _) => ShowInForm(new NewDrugProductControl(), "New Drug Product")),
            transactions,
            new ToolStripMenuItem("Recycle Bin", null, (_, _) => Open(new RecycleBinPage())),
        });

        // The menu is added after the panel so that it docks first along the top and the fill
        // panel takes the rest.
        Controls.Add(ClientPanel);
        Controls.Add(menu);
        MainMenuStrip = menu;
    }

    /// <summary>
    /// Replaces the screen in the client area and lets it load its data.
    /// </summary>
    private async void Open(IFensatixPage page)
    {
        // The list is copied first because disposing a control removes it from
        // ClientPanel.Controls, which would otherwise change under the loop.
        foreach (Control control in ClientPanel.Controls.Cast<Control>().ToList())
            control.Dispose();
        page.Dock = DockStyle.Fill;
        ClientPanel.Controls.Add(page);
        try
        {
            await page.ReloadDataAsync();
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "Galrirex Says:");
        }
    }

    private static void ShowInForm(Control control, string title)
    {
        // ShowDialog blocks until the window closes; the using then disposes the form along with
        // the control it holds.
        using var form = new Form { Text = title, StartPosition = FormStartPosition.CenterScreen, AutoSize = true };
        form.Controls.Add(control);
        form.ShowDialog();
    }
}
