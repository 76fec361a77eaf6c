/*
 * Drives the cart screens for sales, purchases, orders, returns, stores receiving vouchers and
 * transfers inside a real WinForms form against the test database, then reads back what was stored
 * through the repositories. Each test calls TestDatabase.Start, shows its screen with Show, adds
 * lines with Pick and presses Save, Submit or Clear through Ui.Click, which waits until a given
 * condition holds. The helpers refresh the repositories' cached lists before reading a balance,
 * because screens and saves work through local copies. SubmitPaid answers the payment window a
 * paid submit opens as a modal dialog. All tests share the static ActivitySession.CurrentSession
 * and FensatixSettings.Default.
 */
using System.Runtime.ExceptionServices;
using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Base;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Transactions;
using Fensatix.DataAccess.Transactions.Inventory;
using Fensatix.DataAccess.Transactions.Monetary;
using FensatixUI.Controls;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Fensatix.Tests;

public class CartScreenTests
{
    /// <summary>
    /// Returns the same screen typed as T, so tests can reach the members of the subclass. The
    /// form's size gives the item tiles and line views room to lay out.
    /// </summary>
    private static T Show<T>(T screen) where T : CartControl
    {
        var form = new Form { Size = new Size(1200, 800) };
        form.Controls.Add(screen);
        form.Show();
        // Loading starts the screen's empty transaction. SrvControl holds it in a property of its
        // own, so the base Transaction is no sign of that; being created is.
        Ui.Until(() => screen.Created);
        // Blocks on the reload so the item tiles exist before Pick searches ItemsFlowLayoutPanel;
        // without it Pick could find no tile.
        screen.ReloadDataAsync().GetAwaiter().GetResult();
        return screen;
    }

    /// <summary>
    /// Clicks the item's tile; an inventory item is listed once for each location that holds it,
    /// and the tile of the item's own location is the one taken.
    /// </summary>
    private static void Pick(CartControl screen, ISaleable item, decimal quantity)
    {
        // The quantity is set before the click, so the tile's click uses it rather than whatever
        // the last pick left behind.
        screen.Quantity = quantity;
        // The type check matters because a service and an inventory item can share an ID (several
        // tests assert this). For a service both sides of the location test are null, and null
        // equals null, so it matches. Single throws when no tile or more than one tile fits.
        var tile = screen.ItemsFlowLayoutPanel.Controls.Cast<SmallItemView>().Single(x => x.Item.ID == item.ID && x.Item.GetType() == item.GetType()
            && (x.Item as Fensatix.Core.Inventory)?.Location.ID == (item as Fensatix.Core.Inventory)?.Location.ID);
        // The condition is already true, so the click does not wait for anything.
        Ui.Click(tile, () => true);
    }

    /// <summary>
    /// The item's stored balance at a location, its own by default.
    /// </summary>
    private static decimal StockAt(Fensatix.Core.Inventory item, IBusinessLocation? location = null)
    {
        // Reads from the remote store into the cached list first, so the balance is the stored one
        // and not what a screen shows. Single fails if the item has no balance row at that
        // location.
        InventorySqlRepository.RefreshRemoteAsync().GetAwaiter().GetResult();
        return InventorySqlRepository.All.Single(x => x.ID == item.ID && x.Location.ID == (location ?? item.Location).ID).QuantityOnHand;
    }

    /// <summary>
    /// Matches by ID rather than by reference, because the combo box holds its own copies of the
    /// objects; it throws if the choice is missing or listed twice.
    /// </summary>
    private static void Choose(ComboBox box, IBusinessObject choice) =>
        box.SelectedItem = box.Items.Cast<IBusinessObject>().Single(x => x.ID == choice.ID);

    private static Supplier NewSupplier(string name)
    {
        var supplier = new Supplier(name, ActivitySession.CurrentSession.HostUser.ID);
        // Ui.Assert checks the save's result, so a failed save stops the test here instead of at a
        // later lookup.
        Ui.Assert(new SupplierSqlRepository().SaveAsync(supplier).GetAwaiter().GetResult());
        // The screens list the suppliers of the local copy, which a save does not write.
        SupplierSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        return supplier;
    }

    private static Service NewService(string name)
    {
        var session = ActivitySession.CurrentSession;
        // The price of 50 is the one the sale total in the first test adds.
        var service = new Service(name, session.HostUser.ID, session.Location, 50, "Visit", "General");
        Ui.Assert(new ServiceSqlRepository().SaveAsync(service).GetAwaiter().GetResult());
        return service;
    }

    /// <summary>
    /// Unlike Pick, this ignores location, so it suits services and items listed at a single
    /// location only; an item held at two locations makes Single throw.
    /// </summary>
    private static SmallItemView Tile(CartControl screen, ISaleable item) =>
        screen.ItemsFlowLayoutPanel.Controls.Cast<SmallItemView>().Single(x => x.Item.ID == item.ID && x.Item.GetType() == item.GetType());

    private static BusinessLocation NewLocation(string name)
    {
        var session = ActivitySession.CurrentSession;
        // Marked as a store holding inventory; the receiving voucher test picks it as the source.
        var location = new BusinessLocation(name, session.HostUser, session.HostUser.ID, session.Location.ID) { IsStore = true, ContainsInventory = true };
        Ui.Assert(new BusinessLocationSqlRepository().SaveAsync(location).GetAwaiter().GetResult());
        return location;
    }

    /// <summary>
    /// A balance for the item at another location. No screen makes one but a transfer, so it is
    /// written straight to the database.
    /// </summary>
    private static void StockAlsoAt(IBusinessLocation location, Fensatix.Core.Inventory item, decimal quantity)
    {
        using var connection = new SqlConnection(FensatixSettings.ConnectionString);
        using var command = connection.CreateCommand();
        connection.Open();
        // The parameter names match the @ names in the text. The command rejects any name it
        // cannot bind.
        command.CommandText = "insert into inventory_balance_by_location (inventoryid, currentbalance, locationid) values (@item, @quantity, @location)";
        command.Parameters.AddWithValue("@item", item.ID);
        command.Parameters.AddWithValue("@quantity", quantity);
        command.Parameters.AddWithValue("@location", location.ID);
        // The location's balance row is inserted directly; it is not added to any existing
        // balance.
        command.ExecuteNonQuery();
    }

    private static decimal SupplierBalance(ISupplier supplier)
    {
        SupplierSqlRepository.RefreshFromRemoteAsync().GetAwaiter().GetResult();
        return SupplierSqlRepository.AllById[supplier.ID].CurrentBalance;
    }

    private static decimal AccountBalance(CashAccount account)
    {
        CashAccountSqlRepository.RefreshAsync().GetAwaiter().GetResult();
        return CashAccountSqlRepository.AllById[account.ID].CurrentBalance;
    }

    /// <summary>
    /// Exactly one transaction of type T may be in the session's history; a second one of that type
    /// in the same test makes Single throw.
    /// </summary>
    private static T Saved<T>() where T : BusinessTransaction =>
        ActivitySession.CurrentSession.TransactionHistory.OfType<T>().Single();

    /// <summary>
    /// Submits the cart as paid and answers the payment window it opens with ShowDialog. The
    /// dialog's modal loop keeps running WinForms timers, so a timer finds the window among the
    /// open forms and hands its control to answer; should answer throw, the window is closed and
    /// the exception thrown here.
    /// </summary>
    private static void SubmitPaid<T>(CartControl screen, Action<T> answer) where T : Control
    {
        ExceptionDispatchInfo? failure = null;
        bool answered = false;
        // A WinForms timer ticks on the UI thread, so it keeps firing inside the modal loop of
        // ShowDialog while Ui.Click is waiting.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // Looks only at the direct children of each open form, so the payment control has to
            // be placed straight on its window.
            var payment = Application.OpenForms.Cast<Form>().SelectMany(x => x.Controls.OfType<T>()).FirstOrDefault();
            if (payment is null) return;
            // Stopped before answer runs, so ticks during answer's own waits cannot answer the
            // same window a second time.
            timer.Stop();
            var window = payment.FindForm()!;
            try
            {
                answer(payment);
            }
            catch (Exception exception)
            {
                // Capturing keeps the original stack trace for the rethrow below. Closing the
                // window ends ShowDialog, so the submit click can return.
                failure = ExceptionDispatchInfo.Capture(exception);
                window.Close();
            }
            // Set on success and on failure alike, so the wait on the submit can finish in both
            // cases.
            answered = true;
        };
        timer.Start();
        // With the box checked, the submit opens the payment window instead of only storing the
        // invoice.
        screen.PaidCheckBox.Checked = true;
        // Waits until the payment has been answered and the screen has emptied its cart for the
        // next invoice.
        Ui.Click(screen.SubmitButton, () => answered && screen.Transaction.CartItems.Count == 0);
        // Rethrown only after the dialog is gone, so a failure does not leave a modal window open.
        failure?.Throw();
    }

    [Fact]
    public void SalesInvoiceIsSavedAlteredAndSubmitted()
    {
        // Each test starts from a fresh database and session, so IDs and balances begin from the
        // seed. Going by the assertions, Ui.Stock takes quantity, unit cost and price.
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var consultation = new Service("Consultation", ActivitySession.CurrentSession.HostUser.ID, ActivitySession.CurrentSession.Location, 50, "Visit", "General");
        Ui.Assert(new ServiceSqlRepository().SaveAsync(consultation).GetAwaiter().GetResult());
        var screen = Show(new SaleControl(new CustomerView(), null));

        Pick(screen, amoxil, 2);
        Pick(screen, consultation, 1);
        // A second pick of the same item joins the existing line: 2 + 1 gives a line of 3 and no
        // second line.
        Pick(screen, amoxil, 1);
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        // Picked while editing the saved invoice, taking the line to 4; the submit then stores the
        // change under the same ID.
        Pick(screen, amoxil, 1);
        var saleID = screen.Transaction.ID;
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        var sale = SaleSqlRepository.RetrieveAsync(saleID).GetAwaiter().GetResult();
        // Four units at 20 plus one consultation at 50: 80 + 50 = 130.
        Assert.Equal(4 * 20 + 50, sale.TotalAmount);
        // Ordering by "is Service" puts false first, so the inventory line (4) comes before the
        // service line (1).
        Assert.Equal(new[] { 4m, 1m }, sale.CartItems.OrderBy(x => x.Item is Service).Select(x => x.Quantity));
        // 10 in stock less the 4 sold leaves 6.
        Assert.Equal(6, StockAt(amoxil));
        Assert.Contains(ActivitySession.CurrentSession.TransactionHistory, x => x is Sale && x.ID == saleID);
        Assert.Empty(screen.Transaction.CartItems);
    }

    [Fact]
    public void SalesInvoiceRefusesMoreThanTheStockOnHandAndClearGivesItBack()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 5, 12, 20);
        var screen = Show(new SaleControl(new CustomerView(), null));
        // Taken before the picks, so the last assertion reads the same tile's item after Clear.
        var tile = screen.ItemsFlowLayoutPanel.Controls.Cast<SmallItemView>().Single(x => x.Item.ID == amoxil.ID);

        Pick(screen, amoxil, 3);
        // A further pick of the line's item counts what the line already holds.
        Pick(screen, amoxil, 3);

        // 3 on the line plus 3 more is 6, above the 5 on hand, so the second pick is refused and
        // the line keeps 3.
        Assert.Equal(3, Assert.Single(screen.Transaction.CartItems).Quantity);
        Assert.Equal("Cannot Sell more than you have!", Ui.Messages.Last());
        Ui.Click(screen.ClearButton, () => screen.Transaction.CartItems.Count == 0);
        // Clear gives the 3 held by the line back to the tile: 5 again.
        Assert.Equal(5, tile.Item.QuantityOnHand);
    }

    [Fact]
    public void PurchaseRaisesStockSetsCostsAndIsOwedToTheSupplier()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var emzor = NewSupplier("Emzor");
        var screen = Show(new PurchaseControl(new SupplierView(), null));

        Choose(screen.SupplierView.SupplierComboBox, emzor);
        Pick(screen, amoxil, 5);
        Pick(screen, flagyl, 2);
        // Overrides the line's unit cost of 12 with 15; the stored purchase and the item's cost
        // both take 15.
        screen.Panel1.Controls.OfType<PurchaseItemView>().Single(x => x.CartItem.Item.ID == amoxil.ID).UnitCostNumericUpDown!.Value = 15;
        Ui.Click(screen.SubmitButton, () => screen.Transaction.CartItems.Count == 0);

        var purchase = PurchaseSqlRepository.RetrieveAsync(Saved<Purchase>().ID).GetAwaiter().GetResult();
        Assert.Equal(emzor.ID, purchase.Supplier.ID);
        Assert.Equal(new[] { (amoxil.ID, 5m, 15m), (flagyl.ID, 2m, 5m) },
            purchase.CartItems.Select(x => (x.Item.ID, x.Quantity, x.UnitCost)).OrderBy(x => x.ID));
        Assert.Equal(6, StockAt(flagyl));
        Assert.Equal(15, StockAt(amoxil));
        // As StockAt read it back from the database.
        Assert.Equal(15, InventorySqlRepository.AllById[amoxil.ID].UnitCost);
        // What the supplier is owed is the purchase total: 5 × 15 + 2 × 5 = 85.
        Assert.Equal(5 * 15 + 2 * 5, SupplierBalance(emzor));
    }

    [Fact]
    public void PurchaseOrderIsStoredAndLeavesStockAlone()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var emzor = NewSupplier("Emzor");
        var sample = Ui.Stock("Free Sample", 5, 0, 0);
        var visit = NewService("Delivery");
        var screen = Show(new OrderControl(new SupplierView(), null));
        var visitTile = Tile(screen, visit);

        Choose(screen.SupplierView.SupplierComboBox, emzor);
        Pick(screen, amoxil, 20);
        Pick(screen, flagyl, 30);
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        var orderID = screen.Transaction.ID;
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        // An order moves no stock, so both balances below stay at their starting 10 and 4.
        var order = PurchaseOrderSqlRepository.RetrieveAsync(orderID).GetAwaiter().GetResult();
        Assert.Equal(emzor.ID, order.Supplier.ID);
        Assert.Equal(new[] { (amoxil.ID, 20m), (flagyl.ID, 30m) }, order.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        Assert.Equal(10, StockAt(amoxil));
        Assert.Equal(4, StockAt(flagyl));
        // The reload after the submit leaves the service's tile on the service, though Amoxil has its ID.
        Assert.Equal(amoxil.ID, visit.ID);
        Assert.Same(visit.GetType(), visitTile.Item.GetType());
        // An order the store refuses (nothing to pay for) keeps its cart.
        Pick(screen, sample, 1);
        int messages = Ui.Messages.Count;
        Ui.Click(screen.SubmitButton, () => Ui.Messages.Count > messages);
        Assert.Equal("Total Cannot be 0", Ui.Messages.Last());
        Assert.Single(screen.Transaction.CartItems);

        // A restock order takes what each item lacks of its optimum quantity, 20 unless set, and
        // Flagyl's 4 are above its 3.
        flagyl.Product.OptimumQuantity = 3;
        Ui.Assert(new ProductSqlRepository().UpdateAsync(flagyl.Product).GetAwaiter().GetResult());
        // Builds the restock order from stored balances and optimum quantities.
        Ui.Assert(PurchaseOrderSqlRepository.CreateNewAsync().GetAwaiter().GetResult());
        // Assumes the only stored orders are the submitted one and the restock order.
        var restock = PurchaseOrderSqlRepository.GetManyAsync(DateTime.MinValue, DateTime.MaxValue).GetAwaiter().GetResult().Single(x => x.ID != orderID);
        // The first item lacks 20 − 10 = 10 and the sample 20 − 5 = 15. The second item's 4
        // already exceed its optimum of 3, and the service is not stock, so neither gets a line.
        Assert.Equal(new[] { (amoxil.ID, 10m), (sample.ID, 15m) }, restock.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
    }

    [Fact]
    public void ReturnsInwardsIsStoredAndBringsStockBack()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var screen = Show(new ReturnsInControl(new CustomerView(), null));

        // Picks the default client from the repository, so the return has a customer set.
        Choose(screen.CustomerView.CustomerComboBox, ClientSqlRepository.Default);
        Pick(screen, amoxil, 2);
        Pick(screen, flagyl, 1);
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        var returnID = screen.Transaction.ID;
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        var returns = ReturnsInSqlRepository.RetrieveAsync(returnID).GetAwaiter().GetResult();
        Assert.Equal(new[] { (amoxil.ID, 2m), (flagyl.ID, 1m) }, returns.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        // Returns inwards add stock back: 10 + 2 = 12 and 4 + 1 = 5.
        Assert.Equal(12, StockAt(amoxil));
        Assert.Equal(5, StockAt(flagyl));
        // A saved draft submitted as paid is stored once.
        Pick(screen, amoxil, 1);
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        screen.PaidCheckBox.Checked = true;
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);
        // Two returns: the first one, and the draft saved and then submitted as paid, counted
        // once.
        Assert.Equal(2, ReturnsInSqlRepository.GetManyAsync(DateTime.MinValue, DateTime.MaxValue).GetAwaiter().GetResult().Count);
        // 12 + 1 = 13.
        Assert.Equal(13, StockAt(amoxil));
    }

    [Fact]
    public void ReturnsOutwardsIsStoredAndTakesStockOut()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var emzor = NewSupplier("Emzor");
        var visit = NewService("Injection");
        var screen = Show(new ReturnsOutControl(new SupplierView(), null));
        var visitTile = Tile(screen, visit);

        Choose(screen.SupplierView.SupplierComboBox, emzor);
        Pick(screen, amoxil, 2);
        Pick(screen, flagyl, 4);
        // Joins the first line, 2 + 1 = 3, as in a sale.
        Pick(screen, amoxil, 1);
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        var returns = ReturnsOutSqlRepository.GetManyAsync(DateTime.MinValue, DateTime.MaxValue).GetAwaiter().GetResult().Single();
        Assert.Equal(emzor.ID, returns.Supplier.ID);
        Assert.Equal(new[] { (amoxil.ID, 3m), (flagyl.ID, 4m) }, returns.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        // 10 − 3 = 7, and all 4 units of the second item go, leaving 0.
        Assert.Equal(7, StockAt(amoxil));
        Assert.Equal(0, StockAt(flagyl));
        // The goods go back at cost, and their value comes off what the supplier is owed.
        Assert.Equal(-(3 * 12 + 4 * 5), SupplierBalance(emzor));
        // After the submit the screen's picks check the stored balances.
        Pick(screen, flagyl, 1);
        // The balance is 0 after the submit, so even a pick of 1 is refused and no line is added.
        Assert.Equal("Item is Out of Stock!", Ui.Messages.Last());
        Assert.Empty(screen.Transaction.CartItems);
        // The reload leaves the service's tile on the service, though Amoxil has its ID.
        Assert.Equal(amoxil.ID, visit.ID);
        Assert.Same(visit.GetType(), visitTile.Item.GetType());
    }

    [Fact]
    public void StoresReceivingVoucherIsStoredWithItsLines()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var ward = BusinessLocationSqlRepository.All.Single(x => x.Name == "Ward Store");
        // Gauze is held only at the ward, so the store has no balance of it before the receipt.
        var gauze = Ui.Stock("Gauze roll", 2, 4, 6, ward);
        var warehouse = NewLocation("Warehouse");
        var screen = Show(new SrvControl(null));

        // The combo box in the first cell of TableLayoutPanel1 is the voucher's source; the stored
        // voucher reports it as "Warehouse".
        Choose((ComboBox)screen.TableLayoutPanel1.GetControlFromPosition(0, 0), warehouse);
        Pick(screen, amoxil, 6);
        Pick(screen, flagyl, 8);
        // Set on the transaction directly, then read back from the server copy once saved.
        screen.Transaction.OtherCharges = 5;
        // The voucher reaches the server from a thread of its own after the local save.
        Ui.Click(screen.SaveButton, () => screen.EditMode && SrvSqlRepository.RetrieveAsync(screen.Transaction.ID).GetAwaiter().GetResult() is not null);
        var srvID = screen.Transaction.ID;
        Assert.Equal(5, SrvSqlRepository.RetrieveAsync(srvID).GetAwaiter().GetResult().OtherCharges);
        // A line added while editing.
        Pick(screen, gauze, 3);
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        var srv = SrvSqlRepository.RetrieveAsync(srvID).GetAwaiter().GetResult();
        Assert.Equal("Warehouse", srv.Source);
        Assert.Equal(new[] { (amoxil.ID, 6m), (flagyl.ID, 8m), (gauze.ID, 3m) }, srv.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        // A voucher adds stock at the session's location: 10 + 6 = 16 and 4 + 8 = 12. The third
        // item had no balance there, so it reaches 3.
        Assert.Equal(16, StockAt(amoxil));
        Assert.Equal(12, StockAt(flagyl));
        Assert.Equal(3, StockAt(gauze, ActivitySession.CurrentSession.Location));
        // A line cleared away leaves the stock shown as it was.
        Pick(screen, amoxil, 2);
        Ui.Click(screen.ClearButton, () => screen.Transaction.CartItems.Count == 0);
        // The 2 picked and then cleared do not change the 16 shown.
        Assert.Equal(16, Tile(screen, amoxil).Item.QuantityOnHand);
        // A voucher submitted unsaved prints as a saved one does.
        FensatixSettings.Default.SalesPrintOption = "Print 1";
        int jobs = PrintJobs();
        Pick(screen, flagyl, 1);
        Ui.Click(screen.SubmitButton, () => screen.Transaction.CartItems.Count == 0);
        // Compared with the newest job number taken just before the submit.
        Assert.Equal(jobs + 1, PrintJobs());
        // Moved to the ward, the receipt's stock leaves the store for the ward.
        var moved = srv.DeepCopy();
        moved.Location = ward;
        Ui.Assert(ActivitySession.CurrentSession.AlterTransactionAsync(srv, moved).GetAwaiter().GetResult());
        // The 6 received leave the store (16 − 6 = 10) and appear at the ward (0 + 6 = 6).
        Assert.Equal((10, 6), (StockAt(amoxil), StockAt(amoxil, ward)));
    }

    [Fact]
    public void InventoryTransferMovesTheBalanceBetweenLocations()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var main = ActivitySession.CurrentSession.Location;
        var ward = BusinessLocationSqlRepository.All.Single(x => x.Name == "Ward Store");
        // Amoxil is stocked at the ward as well; Flagyl gets its first balance there from the transfer.
        StockAlsoAt(ward, amoxil, 3);
        var visit = NewService("Dressing");
        var screen = Show(new InventoryTransferControl(new LocationsControl(), null));
        var visitTile = Tile(screen, visit);

        // A reload drops the chosen locations along with the lists' selection.
        Choose(screen.LocationsControl.fromLocationComboBox, main);
        Choose(screen.LocationsControl.toLocationcomboBox, ward);
        // The assertion after this checks that the reload cleared both chosen locations, which is
        // why they are chosen again.
        screen.ReloadDataAsync().GetAwaiter().GetResult();
        Assert.Equal((null, null), (screen.LocationsControl.SourceLocation, screen.LocationsControl.DestinationLocation));
        Choose(screen.LocationsControl.fromLocationComboBox, main);
        Choose(screen.LocationsControl.toLocationcomboBox, ward);
        Pick(screen, amoxil, 4);
        Pick(screen, flagyl, 1);
        Ui.Click(screen.SaveButton, () => screen.EditMode);
        var transferID = screen.Transaction.ID;
        // The save leaves the 6 Amoxil the pick left, so 5 more can still go; the submit alters the
        // saved transfer.
        Pick(screen, amoxil, 5);
        // The submit stores the saved transfer with the first item at 4 + 5 = 9.
        Ui.Click(screen.SubmitButton, () => !screen.EditMode);

        var transfer = InventoryTransferSqlRepository.RetrieveAsync(transferID).GetAwaiter().GetResult()!;
        Assert.Equal((main.ID, ward.ID), (transfer.FromLocation.ID, transfer.ToLocation.ID));
        Assert.Equal(new[] { (amoxil.ID, 9m), (flagyl.ID, 1m) }, transfer.CartItems.Select(x => (x.Item.ID, x.Quantity)).OrderBy(x => x.ID));
        // 10 − 9 = 1 at the main store and 3 + 9 = 12 at the ward; for the second item, 4 − 1 = 3
        // and 0 + 1 = 1.
        Assert.Equal((1, 12), (StockAt(amoxil), StockAt(amoxil, ward)));
        Assert.Equal((3, 1), (StockAt(flagyl), StockAt(flagyl, ward)));
        // The reloads leave the service's tile on the service, though Amoxil has its ID.
        Assert.Equal(amoxil.ID, visit.ID);
        Assert.Same(visit.GetType(), visitTile.Item.GetType());

        // The screens reload from the local copy, which keeps the balance at each location, and
        // the item's history here counts the transfer out.
        InventorySqlRepository.RefreshAsync().GetAwaiter().GetResult();
        Assert.Equal(12, InventorySqlRepository.All.Single(x => x.ID == amoxil.ID && x.Location.ID == ward.ID).QuantityOnHand);
        // A window from yesterday to tomorrow, so the transfer made today is included.
        var history = InventorySqlRepository.GetHistory(amoxil.ID, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), 1, 20).GetAwaiter().GetResult();
        // The history is a DataTable; Select filters it to the single transfer row, whose quantity
        // is negative because the stock left this location.
        Assert.Equal(-9m, Convert.ToDecimal(history.Select("[Transaction] = 'Transfer'").Single()["Quantity"]));
    }

    [Fact]
    public void PaidSaleStoresAReceiptAgainstTheSale()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 10, 5, 9);
        var bank = CashAccountSqlRepository.All.Single(x => x.Name == "Bank Account");
        var screen = Show(new SaleControl(new CustomerView(), null));

        Pick(screen, amoxil, 2);
        Pick(screen, flagyl, 3);
        SubmitPaid<NewReceiptControl>(screen, receipt =>
        {
            // Pays into the bank account rather than the payment window's default account.
            Choose(receipt.AccountComboBox, bank);
            // The wait ends once the receipt control is removed from its window after paying.
            Ui.Click(receipt.PayButton, () => receipt.Parent is null);
        });

        var sale = SaleSqlRepository.RetrieveAsync(Saved<Sale>().ID).GetAwaiter().GetResult();
        var receipt = ReceiptSqlRepository.GetManyAsync(DateTime.MinValue, DateTime.MaxValue).GetAwaiter().GetResult().Single();
        // The receipt is tied to the sale and is worth the whole invoice: 2 × 20 + 3 × 9 = 67,
        // paid into the bank.
        Assert.Equal((sale.ID, 2 * 20 + 3 * 9m, bank.ID), (receipt.AssociatedSale.ID, receipt.TotalAmount, receipt.Account.ID));
        Assert.Equal((2 * 20 + 3 * 9m, InvoiceStatus.Paid), (sale.AmountPaid, sale.Status));
        // The bank's balance grows by the 67 received.
        Assert.Equal(2 * 20 + 3 * 9, AccountBalance(bank));
    }

    /// <summary>
    /// The number of the newest job the printer queues have taken (as PDF-12), finished ones included.
    /// </summary>
    private static int PrintJobs()
    {
        // -W all lists finished jobs as well as pending ones, so a job that has already printed
        // still counts.
        using var lpstat = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("lpstat", "-W all -o") { RedirectStandardOutput = true, UseShellExecute = false });
        string jobs = lpstat.StandardOutput.ReadToEnd();
        lpstat.WaitForExit();
        // Takes the number after the last hyphen of each line's first word, so a queue name
        // containing hyphens still parses. With no jobs, DefaultIfEmpty gives 0.
        return jobs.Split('\n').Where(x => x.Length > 0).Select(x => int.Parse(x.Split(' ')[0].Split('-').Last())).DefaultIfEmpty().Max();
    }

    [Fact]
    public void PaidSalePrintsItsReceiptOnlyWhenTheSettingIsOn()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var screen = Show(new SaleControl(new CustomerView(), null));
        // The first entry is the job count before any sale; each pass adds the count after its
        // sale.
        var jobs = new List<int> { PrintJobs() };

        // The seed turns printreceiptafterpayment on, and leaves the invoice unprinted.
        foreach (bool on in new[] { true, false })
        {
            FensatixSettings.Default.PrintReceiptOnPayment = on;
            Pick(screen, amoxil, 1);
            // Only Pay is clicked, so the payment goes to the window's defaults.
            SubmitPaid<NewReceiptControl>(screen, receipt => Ui.Click(receipt.PayButton, () => receipt.Parent is null));
            jobs.Add(PrintJobs());
        }

        // The differences between consecutive counts: one job with the setting on, none with it
        // off.
        Assert.Equal(new[] { 1, 0 }, jobs.Zip(jobs.Skip(1), (before, after) => after - before));
    }

    [Fact]
    public void PaidSaleRefusesMoreThanIsDueAndStoresNoReceipt()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 10, 5, 9);
        var screen = Show(new SaleControl(new CustomerView(), null));
        string shown = null!;

        Pick(screen, amoxil, 2);
        Pick(screen, flagyl, 3);
        SubmitPaid<NewReceiptControl>(screen, receipt =>
        {
            // One more than the invoice total of 67.
            receipt.AmountNumericUpDown.Value = 2 * 20 + 3 * 9 + 1;
            // The wait ends when the button is enabled again after the refusal, or when the window
            // has gone.
            Ui.Click(receipt.PayButton, () => receipt.PayButton.Enabled || receipt.Parent is null);
            shown = receipt.MessageLabel.Text;
            // A refused payment leaves the window open, so it is closed here to end ShowDialog.
            receipt.FindForm()?.Close();
        });

        var sale = SaleSqlRepository.RetrieveAsync(Saved<Sale>().ID).GetAwaiter().GetResult();
        Assert.Equal("Amount paid cannot be more than invoice total!", shown);
        Assert.Empty(ReceiptSqlRepository.GetManyAsync(DateTime.MinValue, DateTime.MaxValue).GetAwaiter().GetResult());
        // The invoice is still stored, but it stays unpaid with nothing paid against it.
        Assert.Equal((0m, InvoiceStatus.Unpaid), (sale.AmountPaid, sale.Status));
        Assert.Equal(0, AccountBalance(CashAccountSqlRepository.Default));
    }

    [Fact]
    public void PaidPurchaseStoresASupplierPayment()
    {
        TestDatabase.Start();
        var amoxil = Ui.Stock("Amoxil 500mg", 10, 12, 20);
        var flagyl = Ui.Stock("Flagyl 400mg", 4, 5, 9);
        var emzor = NewSupplier("Emzor");
        var cash = CashAccountSqlRepository.Default;
        var screen = Show(new PurchaseControl(new SupplierView(), null));

        Choose(screen.SupplierView.SupplierComboBox, emzor);
        Pick(screen, amoxil, 5);
        Pick(screen, flagyl, 2);
        SubmitPaid<NewSupplierPaymentControl>(screen, payment =>
        {
            // Less than the 5 × 12 + 2 × 5 = 70 due, so the purchase stays unpaid.
            payment.AmountNumericUpDown.Value = 50;
            Ui.Click(payment.PayButton, () => payment.Parent is null);
        });

        var purchase = PurchaseSqlRepository.RetrieveAsync(Saved<Purchase>().ID).GetAwaiter().GetResult();
        var payment = SupplierPaymentSqlRepository.GetManyAsync(DateTime.MinValue, DateTime.MaxValue).GetAwaiter().GetResult().Single();
        Assert.Equal((purchase.ID, emzor.ID, 50m, cash.ID), (payment.Purchase.ID, payment.Supplier.ID, payment.TotalAmount, payment.Account.ID));
        Assert.Equal((50m, InvoiceStatus.Unpaid), (purchase.AmountPaid, purchase.Status));
        // The supplier is owed 70 − 50 = 20.
        Assert.Equal(5 * 12 + 2 * 5 - 50, SupplierBalance(emzor));
        // The payment leaves the default cash account, taking it from 0 to −50.
        Assert.Equal(-50, AccountBalance(cash));
    }
}
