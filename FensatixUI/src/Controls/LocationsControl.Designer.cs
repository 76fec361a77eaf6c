namespace FensatixUI.Controls;

partial class LocationsControl
{
    private System.ComponentModel.IContainer components = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        ContextMenuStrip1 = new ContextMenuStrip(components);
        ViewMenuItem = new ToolStripMenuItem();
        ReprintMenuItem1 = new ToolStripMenuItem();
        fromLocationComboBox = new ComboBox();
        label1 = new Label();
        label2 = new Label();
        toLocationcomboBox = new ComboBox();
        ContextMenuStrip1.SuspendLayout();
        SuspendLayout();
        // 
        // ContextMenuStrip1
        // 
        ContextMenuStrip1.Items.AddRange(new ToolStripItem[] { ViewMenuItem, ReprintMenuItem1 });
        ContextMenuStrip1.Name = "ContextMenuStrip1";
        ContextMenuStrip1.Size = new Size(113, 48);
        // 
        // ViewMenuItem
        // 
        ViewMenuItem.Name = "ViewMenuItem";
        ViewMenuItem.Size = new Size(112, 22);
        ViewMenuItem.Text = "View";
        // 
        // ReprintMenuItem1
        // 
        ReprintMenuItem1.Name = "ReprintMenuItem1";
        ReprintMenuItem1.Size = new Size(112, 22);
        ReprintMenuItem1.Text = "Reprint";
        // 
        // fromLocationComboBox
        // 
        fromLocationComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        fromLocationComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
        fromLocationComboBox.FormattingEnabled = true;
        fromLocationComboBox.Location = new Point(3, 30);
        fromLocationComboBox.Name = "fromLocationComboBox";
        fromLocationComboBox.Size = new Size(530, 23);
        fromLocationComboBox.TabIndex = 20;
        fromLocationComboBox.SelectedIndexChanged += fromLocationComboBox_SelectedIndexChanged;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(3, 12);
        label1.Name = "label1";
        label1.Size = new Size(38, 15);
        label1.TabIndex = 21;
        label1.Text = "From:";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(3, 71);
        label2.Name = "label2";
        label2.Size = new Size(22, 15);
        label2.TabIndex = 23;
        label2.Text = "To:";
        // 
        // toLocationcomboBox
        // 
        toLocationcomboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        toLocationcomboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
        toLocationcomboBox.FormattingEnabled = true;
        toLocationcomboBox.Location = new Point(3, 89);
        toLocationcomboBox.Name = "toLocationcomboBox";
        toLocationcomboBox.Size = new Size(530, 23);
        toLocationcomboBox.TabIndex = 22;
        toLocationcomboBox.SelectedIndexChanged += toLocationcomboBox_SelectedIndexChanged;
        // 
        // LocationsControl
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(label2);
        Controls.Add(toLocationcomboBox);
        Controls.Add(label1);
        Controls.Add(fromLocationComboBox);
        Name = "LocationsControl";
        Size = new Size(607, 150);
        Load += LocationsControl_Load;
        ContextMenuStrip1.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    internal ContextMenuStrip ContextMenuStrip1 = null!;
    internal ToolStripMenuItem ViewMenuItem = null!;
    internal ToolStripMenuItem ReprintMenuItem1 = null!;
    internal ComboBox fromLocationComboBox = null!;
    private Label label1 = null!;
    private Label label2 = null!;
    internal ComboBox toLocationcomboBox = null!;
}
