using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace FensatixUI.Controls;

/// <summary>
/// One monetary transaction shown read-only: its header, its party, the cash account it went
/// through and its amount. For a cash transfer the account is the one paid from and the party the
/// one paid to.
/// </summary>
public class MonetaryTransactionView : UserControl
{
    private readonly MonetaryTransaction transaction;

    private TableLayoutPanel TableLayoutPanel1;

    public MonetaryTransactionView(MonetaryTransaction transaction)
    {
        this.transaction = transaction;
        InitializeComponent();
        ShowTransaction();
    }

    private void ShowTransaction()
    {
        AddRow("Type", transaction.TypeInfo?.FullyQualifiedName ?? transaction.TypeName);
        AddRow("Number", transaction.ID.ToString());
        AddRow("Date", transaction.TransactionDate.ToString("G"));
        AddRow("Department", transaction.Location?.Name);
        AddRow("User", ApplicationUserSqlRepository.AllById.TryGetValue(transaction.AssociatedUser, out var user) ? user.Name : null);
        AddRow("Status", transaction.TransactionStatus);
        AddRow("Party", transaction.Party?.Name);
        AddRow("Account", transaction.Account?.Name);
        if (!string.IsNullOrWhiteSpace(transaction.Explanation))
            AddRow("Explanation", transaction.Explanation);
        AddRow("Amount", transaction.TotalAmount.ToString("N2"), true);

        // An empty last row takes the spare height, so the rows above keep to the top.
        TableLayoutPanel1.RowCount++;
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
    }

    /// <summary>
    /// Adds a caption and its value as the next row; a null value shows as blank.
    /// </summary>
    private void AddRow(string caption, string? value, bool large = false)
    {
        int row = TableLayoutPanel1.RowCount++;
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        TableLayoutPanel1.Controls.Add(new Label
        {
            AutoSize = true,
            Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold),
            ForeColor = Color.Maroon,
            Margin = new Padding(4, 3, 4, 3),
            Text = caption + ":"
        }, 0, row);
        TableLayoutPanel1.Controls.Add(new Label
        {
            AutoSize = true,
            Font = large ? new Font("Microsoft Sans Serif", 12F, FontStyle.Bold) : new Font("Microsoft Sans Serif", 8.25F),
            Margin = new Padding(4, 3, 4, 3),
            MaximumSize = new Size(300, 0),
            Text = value ?? ""
        }, 1, row);
    }

    private void InitializeComponent()
    {
        TableLayoutPanel1 = new TableLayoutPanel();
        SuspendLayout();
        // 
        // TableLayoutPanel1
        // 
        TableLayoutPanel1.ColumnCount = 2;
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        TableLayoutPanel1.Dock = DockStyle.Fill;
        TableLayoutPanel1.Name = "TableLayoutPanel1";
        TableLayoutPanel1.Padding = new Padding(8);
        TableLayoutPanel1.RowCount = 0;
        // 
        // MonetaryTransactionView
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(TableLayoutPanel1);
        // Fills the host form, whose client area is a little smaller than the size it is given.
        Dock = DockStyle.Fill;
        Name = "MonetaryTransactionView";
        Size = new Size(420, 320);
        ResumeLayout(false);
    }
}
