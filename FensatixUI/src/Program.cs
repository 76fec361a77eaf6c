using FensatixUI.NonUI_Classes;

namespace FensatixUI;

public static class Program
{
    /// <summary>
    /// Loads the data, asks for the login until it is right, registers the recurring sales and
    /// runs the main window.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var initializer = new SessionInitializer();
        initializer.LoadDataAsync().GetAwaiter().GetResult();

        using (var login = new LoginForm(initializer))
        {
            if (login.ShowDialog() != DialogResult.OK)
                return;
        }

        RecurringTransactionsHelper.Register();
        Application.Run(new MainForm());
    }
}
