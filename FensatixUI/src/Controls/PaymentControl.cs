using Fensatix.Core;
using Fensatix.DataAccess.Transactions.Monetary;

namespace FensatixUI.Controls;

/// <summary>
/// The payment window's control for a stored invoice: the amount due, the cash account, the amount
/// and an explanation. A payment the store refuses is explained on the control; a stored one
/// removes the control from its parent, which closes the window hosting it.
/// </summary>
public abstract class PaymentControl : UserControl
{
    private readonly Label TitleLabel = new() { AutoSize = true, Location = new Point(12, 12) };
    private readonly Label AmountDueLabel = new() { AutoSize = true, Location = new Point(12, 36) };
    private readonly Label AccountLabel = new() { AutoSize = true, Location = new Point(12, 66), Text = "Cash account:" };
    internal readonly ComboBox AccountComboBox = new() { Location = new Point(120, 62), Size = new Size(220, 23), DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly Label AmountLabel = new() { AutoSize = true, Location = new Point(12, 96), Text = "Amount:" };
    internal readonly NumericUpDown AmountNumericUpDown = new() { Location = new Point(120, 92), Size = new Size(220, 23), DecimalPlaces = 2, Maximum = 1000000000M, ThousandsSeparator = true };
    private readonly Label ExplanationLabel = new() { AutoSize = true, Location = new Point(12, 126), Text = "Explanation:" };
    internal readonly TextBox ExplanationTextBox = new() { Location = new Point(120, 122), Size = new Size(220, 23) };
    internal readonly Label MessageLabel = new() { Location = new Point(12, 154), Size = new Size(328, 34), ForeColor = Color.Firebrick };
    internal readonly Button PayButton = new() { Location = new Point(240, 192), Size = new Size(100, 30), Text = "Pay" };

    protected PaymentControl(string title, decimal amountDue)
    {
        Size = new Size(360, 235);
        TitleLabel.Text = title;
        AmountDueLabel.Text = $"Amount due: {amountDue:N2}";
        AccountComboBox.Items.AddRange(CashAccountSqlRepository.All.ToArray());
        if (CashAccountSqlRepository.All.Count > 0)
        {
            AccountComboBox.SelectedItem = CashAccountSqlRepository.Default;
        }
        AmountNumericUpDown.Value = Math.Max(amountDue, decimal.Zero);
        Controls.AddRange(new Control[] { TitleLabel, AmountDueLabel, AccountLabel, AccountComboBox, AmountLabel,
            AmountNumericUpDown, ExplanationLabel, ExplanationTextBox, MessageLabel, PayButton });
        PayButton.Click += PayButton_Click;
    }

    /// <summary>
    /// Pays the invoice through PaymentRouter. The payment credits the invoice while it is being
    /// built, before the store can refuse it, so a refused payment is taken off the invoice again.
    /// </summary>
    protected abstract Task<FensatixResponse> PayAsync(decimal amount, CashAccount account, string explanation);

    private async void PayButton_Click(object? sender, EventArgs e)
    {
        PayButton.Enabled = false;
        MessageLabel.Text = string.Empty;
        FensatixResponse response = await PayAsync(AmountNumericUpDown.Value, (CashAccount)AccountComboBox.SelectedItem, ExplanationTextBox.Text);
        if (!response.Status)
        {
            MessageLabel.Text = response.Response;
            PayButton.Enabled = true;
            return;
        }
        Parent?.Controls.Remove(this);
    }
}
