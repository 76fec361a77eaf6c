/*
 * A fixed dialog that passes the email and password to SessionInitializer.SignInAsync. On success
 * it sets DialogResult to OK, which closes the form when it is shown with ShowDialog. A wrong pair
 * clears only the password and leaves the form open for another try.
 */
using FensatixUI.NonUI_Classes;

namespace FensatixUI;

/// <summary>
/// Asks for the email and password until the pair is right; closes with OK once the session is
/// open, or Cancel when the user gives up.
/// </summary>
public class LoginForm : Form
{
    private readonly SessionInitializer initializer;
    private readonly TextBox EmailTextBox = new() { Width = 220 };
    private readonly TextBox PasswordTextBox = new() { Width = 220, UseSystemPasswordChar = true };
    private readonly Button LoginButton = new() { Text = "Log In", Width = 100 };

    public LoginForm(SessionInitializer initializer)
    {
        this.initializer = initializer;
        Text = "Fensatix: Log In";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MaximizeBox = false;
        MinimizeBox = false;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;

        var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
        layout.Controls.Add(new Label { Text = "Email", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        layout.Controls.Add(EmailTextBox, 1, 0);
        layout.Controls.Add(new Label { Text = "Password", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
        layout.Controls.Add(PasswordTextBox, 1, 1);
        layout.Controls.Add(LoginButton, 1, 2);
        Controls.Add(layout);

        // Pressing Enter in either box clicks Log In.
        AcceptButton = LoginButton;
        LoginButton.Click += LoginButton_Click;
    }

    private async void LoginButton_Click(object? sender, EventArgs e)
    {
        // The button is disabled while the sign-in awaits, so another click or Enter cannot start
        // a second attempt. The finally block enables it again after every outcome.
        LoginButton.Enabled = false;
        try
        {
            // The email is trimmed of surrounding spaces; the password is passed exactly as typed.
            if (await initializer.SignInAsync(EmailTextBox.Text.Trim(), PasswordTextBox.Text))
            {
                DialogResult = DialogResult.OK;
                return;
            }
            MessageBox.Show("Wrong email or password.", "Galrirex Says:");
            PasswordTextBox.Clear();
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "Galrirex Says:");
        }
        finally
        {
            LoginButton.Enabled = true;
        }
    }
}
