using Fensatix.Core;
using Fensatix.DataAccess;
using Fensatix.DataAccess.Transactions.Monetary;

namespace FensatixUI.Controls;

/// <summary>
/// Pays the supplier for a stored purchase. A payment the store refuses is explained on the
/// control; a stored one removes the control from its parent, which closes the window hosting it.
/// </summary>
public class NewSupplierPaymentControl : UserControl
{
    private readonly Purchase purchase;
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

    public NewSupplierPaymentControl(Purchase purchase)
    {
        this.purchase = purchase;
        Size = new Size(360, 235);
        TitleLabel.Text = $"Payment to {purchase.Supplier?.Name}";
        AmountDueLabel.Text = $"Amount due: {purchase.Balance:N2}";
        AccountComboBox.Items.AddRange(CashAccountSqlRepository.All.ToArray());
        if (CashAccountSqlRepository.All.Count > 0)
        {
            AccountComboBox.SelectedItem = CashAccountSqlRepository.Default;
        }
        AmountNumericUpDown.Value = Math.Max(purchase.Balance, decimal.Zero);
        Controls.AddRange(new Control[] { TitleLabel, AmountDueLabel, AccountLabel, AccountComboBox, AmountLabel,
            AmountNumericUpDown, ExplanationLabel, ExplanationTextBox, MessageLabel, PayButton });
        PayButton.Click += PayButton_Click;
    }

    private async void PayButton_Click(object? sender, EventArgs e)
    {
        PayButton.Enabled = false;
        MessageLabel.Text = string.Empty;
        // The payment credits the purchase while it is being built, before the store can refuse it,
        // so a refused payment is taken off the purchase again.
        decimal amountPaid = purchase.AmountPaid;
        InvoiceStatus status = purchase.Status;
        FensatixResponse response = await PaymentRouter.PayAsync(purchase, AmountNumericUpDown.Value, purchase.Supplier,
            (CashAccount)AccountComboBox.SelectedItem, ExplanationTextBox.Text);
        if (!response.Status)
        {
            purchase.AmountPaid = amountPaid;
            purchase.Status = status;
            MessageLabel.Text = response.Response;
            PayButton.Enabled = true;
            return;
        }
        Parent?.Controls.Remove(this);
    }
}
