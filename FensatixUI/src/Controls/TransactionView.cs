using Fensatix.Core;
using Fensatix.DataAccess.Base;

namespace FensatixUI.Controls;

/// <summary>
/// One transaction shown read-only as captioned rows: the header every kind has (type, number,
/// date, department, user, status, party), then what the kind adds.
/// </summary>
public class TransactionView : UserControl
{
    protected readonly TableLayoutPanel TableLayoutPanel1 = new()
    {
        ColumnCount = 2, Dock = DockStyle.Fill, Name = "TableLayoutPanel1", Padding = new Padding(8), RowCount = 0
    };

    protected TransactionView(BusinessTransaction transaction, Size size)
    {
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        Controls.Add(TableLayoutPanel1);
        // Fills the host form, whose client area is a little smaller than the size it is given.
        Dock = DockStyle.Fill;
        Size = size;

        AddRow("Type", transaction.TypeInfo?.FullyQualifiedName ?? transaction.TypeName);
        AddRow("Number", transaction.ID.ToString());
        AddRow("Date", transaction.TransactionDate.ToString("G"));
        AddRow("Department", transaction.Location?.Name);
        AddRow("User", ApplicationUserSqlRepository.AllById.TryGetValue(transaction.AssociatedUser, out var user) ? user.Name : null);
        AddRow("Status", transaction.TransactionStatus);
        AddRow("Party", transaction.Party?.Name);
    }

    /// <summary>
    /// Adds a caption and its value as the next row; a null value shows as blank.
    /// </summary>
    protected void AddRow(string caption, string? value, bool large = false)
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
            MaximumSize = new Size(Size.Width - 140, 0),
            Text = value ?? ""
        }, 1, row);
    }

    /// <summary>
    /// A last row that takes the spare height.
    /// </summary>
    protected int AddFillRow()
    {
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        return TableLayoutPanel1.RowCount++;
    }
}
