using System.Reflection;
using Fensatix.Core;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;

namespace Fensatix.Tests;

/// <summary>
/// Drives screens as a user would: runs the WinForms queue so async handlers finish, answers
/// message boxes as they open (keeping their text), and makes the stock the carts pick from.
/// </summary>
internal static class Ui
{
    public static readonly List<string> Messages = new();
    private static System.Windows.Forms.Timer closer;

    public static void Until(Func<bool> done, int seconds = 30)
    {
        if (closer is null)
        {
            closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += (_, _) => CloseMessageBoxes();
            closer.Start();
        }
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end)
                throw new TimeoutException("Messages: " + string.Join(" | ", Messages));
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Clicks a control and runs the queue until done() holds.
    /// </summary>
    public static void Click(Control control, Func<bool> done)
    {
        Until(() => true);
        control.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(control, [EventArgs.Empty]);
        Until(done);
    }

    /// <summary>
    /// Clicks a menu item and runs the queue until done() holds.
    /// </summary>
    public static void Click(ToolStripItem item, Func<bool> done)
    {
        Until(() => true);
        item.PerformClick();
        Until(done);
    }

    private static DialogResult answer = DialogResult.None;

    /// <summary>
    /// Runs act with the message boxes that open answered by that button (Yes to a confirmation)
    /// instead of closed unanswered.
    /// </summary>
    public static void Answering(DialogResult button, Action act)
    {
        answer = button;
        try
        {
            act();
        }
        finally
        {
            answer = DialogResult.None;
        }
    }

    private static void CloseMessageBoxes()
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
        {
            Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form));
            if (answer != DialogResult.None)
                form.DialogResult = answer;
            form.Close();
        }
    }

    /// <summary>
    /// A product with a stock item of that quantity at the session's location, or the one given.
    /// </summary>
    public static Fensatix.Core.Inventory Stock(string name, decimal quantity, decimal cost, decimal price, IBusinessLocation? location = null)
    {
        var session = ActivitySession.CurrentSession;
        var product = new Product(name, session.HostUser.ID, ItemGroupSqlRepository.Default.Name);
        Assert(new ProductSqlRepository().SaveAsync(product).GetAwaiter().GetResult());
        var item = new Fensatix.Core.Inventory(product, session.HostUser.ID, location ?? session.Location, "Main Shelf")
        {
            UnitCost = cost, UnitPrice = price, WholesalePrice = price, QuantityOnHand = quantity,
            UnitOfSale = "Pieces", ExpiryDate = DateTime.Today.AddYears(1), ManufacturingDate = DateTime.Today
        };
        Assert(new InventorySqlRepository().SaveAsync(item).GetAwaiter().GetResult());
        return item;
    }

    /// <summary>
    /// A purchase from the default supplier at the session's location, not yet saved.
    /// </summary>
    public static Purchase NewPurchase(params (Fensatix.Core.Inventory item, decimal quantity)[] lines)
    {
        var session = ActivitySession.CurrentSession;
        var purchase = new Purchase(SupplierSqlRepository.Default, session.HostUser.ID, session.Location);
        foreach (var (item, quantity) in lines)
            purchase.CartItems.Add(new CartItem(item, quantity));
        return purchase;
    }

    public static void Assert(FensatixResponse response) => Xunit.Assert.True(response.Status, response.Response);
}
