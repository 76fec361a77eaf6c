namespace FensatixUI.Controls;

partial class CartControl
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
        TableLayoutPanel1 = new TableLayoutPanel();
        OptionsFlowLayoutPanel = new FlowLayoutPanel();
        QuantityLabel = new Label();
        QuantityNumericUpDown = new QuantityUpDown();
        CartCheckBox = new CheckBox();
        PaidCheckBox = new CheckBox();
        ItemsPanel = new Panel();
        ItemsFlowLayoutPanel = new FlowLayoutPanel();
        SearchTextBox = new TextBox();
        Panel1 = new FlowLayoutPanel();
        ButtonsFlowLayoutPanel = new FlowLayoutPanel();
        SubmitButton = new Button();
        SaveButton = new Button();
        ClearButton = new Button();
        ItemsCountButton = new Button();
        TableLayoutPanel1.SuspendLayout();
        OptionsFlowLayoutPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)QuantityNumericUpDown).BeginInit();
        ItemsPanel.SuspendLayout();
        ButtonsFlowLayoutPanel.SuspendLayout();
        SuspendLayout();
        // 
        // TableLayoutPanel1
        // 
        TableLayoutPanel1.ColumnCount = 2;
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        TableLayoutPanel1.Controls.Add(OptionsFlowLayoutPanel, 1, 0);
        TableLayoutPanel1.Controls.Add(ItemsPanel, 0, 1);
        TableLayoutPanel1.Controls.Add(Panel1, 1, 1);
        TableLayoutPanel1.Controls.Add(ButtonsFlowLayoutPanel, 1, 2);
        TableLayoutPanel1.Dock = DockStyle.Fill;
        TableLayoutPanel1.Location = new Point(0, 0);
        TableLayoutPanel1.Name = "TableLayoutPanel1";
        TableLayoutPanel1.RowCount = 3;
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));
        TableLayoutPanel1.Size = new Size(1000, 600);
        TableLayoutPanel1.TabIndex = 0;
        // 
        // OptionsFlowLayoutPanel
        // 
        OptionsFlowLayoutPanel.Controls.Add(QuantityLabel);
        OptionsFlowLayoutPanel.Controls.Add(QuantityNumericUpDown);
        OptionsFlowLayoutPanel.Controls.Add(CartCheckBox);
        OptionsFlowLayoutPanel.Controls.Add(PaidCheckBox);
        OptionsFlowLayoutPanel.Dock = DockStyle.Fill;
        OptionsFlowLayoutPanel.Name = "OptionsFlowLayoutPanel";
        OptionsFlowLayoutPanel.Size = new Size(494, 56);
        OptionsFlowLayoutPanel.TabIndex = 1;
        // 
        // QuantityLabel
        // 
        QuantityLabel.AutoSize = true;
        QuantityLabel.Margin = new Padding(3, 9, 3, 0);
        QuantityLabel.Name = "QuantityLabel";
        QuantityLabel.Size = new Size(56, 15);
        QuantityLabel.TabIndex = 0;
        QuantityLabel.Text = "Quantity:";
        // 
        // QuantityNumericUpDown
        // 
        QuantityNumericUpDown.Margin = new Padding(3, 6, 12, 3);
        QuantityNumericUpDown.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
        QuantityNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        QuantityNumericUpDown.Name = "QuantityNumericUpDown";
        QuantityNumericUpDown.Size = new Size(80, 23);
        QuantityNumericUpDown.TabIndex = 1;
        QuantityNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        QuantityNumericUpDown.KeyDown += RaiseShortcuts;
        // 
        // CartCheckBox
        // 
        CartCheckBox.AutoSize = true;
        CartCheckBox.Margin = new Padding(3, 8, 3, 3);
        CartCheckBox.Name = "CartCheckBox";
        CartCheckBox.Size = new Size(78, 19);
        CartCheckBox.TabIndex = 2;
        CartCheckBox.Text = "Wholesale";
        CartCheckBox.UseVisualStyleBackColor = true;
        CartCheckBox.Visible = false;
        // 
        // PaidCheckBox
        // 
        PaidCheckBox.AutoSize = true;
        PaidCheckBox.Margin = new Padding(3, 8, 3, 3);
        PaidCheckBox.Name = "PaidCheckBox";
        PaidCheckBox.Size = new Size(48, 19);
        PaidCheckBox.TabIndex = 3;
        PaidCheckBox.Text = "Paid";
        PaidCheckBox.UseVisualStyleBackColor = true;
        // 
        // ItemsPanel
        // 
        ItemsPanel.Controls.Add(ItemsFlowLayoutPanel);
        ItemsPanel.Controls.Add(SearchTextBox);
        ItemsPanel.Dock = DockStyle.Fill;
        ItemsPanel.Name = "ItemsPanel";
        ItemsPanel.Size = new Size(494, 480);
        ItemsPanel.TabIndex = 2;
        // 
        // ItemsFlowLayoutPanel
        // 
        ItemsFlowLayoutPanel.AutoScroll = true;
        ItemsFlowLayoutPanel.BorderStyle = BorderStyle.FixedSingle;
        ItemsFlowLayoutPanel.Dock = DockStyle.Fill;
        ItemsFlowLayoutPanel.Name = "ItemsFlowLayoutPanel";
        ItemsFlowLayoutPanel.Size = new Size(494, 457);
        ItemsFlowLayoutPanel.TabIndex = 1;
        // 
        // SearchTextBox
        // 
        SearchTextBox.Dock = DockStyle.Top;
        SearchTextBox.Name = "SearchTextBox";
        SearchTextBox.Size = new Size(494, 23);
        SearchTextBox.TabIndex = 0;
        SearchTextBox.TextChanged += SearchTextBox_TextChanged;
        SearchTextBox.KeyDown += RaiseShortcuts;
        // 
        // Panel1
        // 
        Panel1.AutoScroll = true;
        Panel1.BorderStyle = BorderStyle.FixedSingle;
        Panel1.Dock = DockStyle.Fill;
        Panel1.FlowDirection = FlowDirection.TopDown;
        Panel1.Name = "Panel1";
        Panel1.Size = new Size(494, 480);
        Panel1.TabIndex = 3;
        Panel1.WrapContents = false;
        Panel1.ControlRemoved += Panel1_ControlRemoved;
        // 
        // ButtonsFlowLayoutPanel
        // 
        ButtonsFlowLayoutPanel.Controls.Add(SubmitButton);
        ButtonsFlowLayoutPanel.Controls.Add(SaveButton);
        ButtonsFlowLayoutPanel.Controls.Add(ClearButton);
        ButtonsFlowLayoutPanel.Controls.Add(ItemsCountButton);
        ButtonsFlowLayoutPanel.Dock = DockStyle.Fill;
        ButtonsFlowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
        ButtonsFlowLayoutPanel.Name = "ButtonsFlowLayoutPanel";
        ButtonsFlowLayoutPanel.Size = new Size(494, 42);
        ButtonsFlowLayoutPanel.TabIndex = 4;
        // 
        // SubmitButton
        // 
        SubmitButton.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
        SubmitButton.Name = "SubmitButton";
        SubmitButton.Size = new Size(160, 36);
        SubmitButton.TabIndex = 0;
        SubmitButton.Text = "0.00";
        SubmitButton.UseVisualStyleBackColor = true;
        // 
        // SaveButton
        // 
        SaveButton.Name = "SaveButton";
        SaveButton.Size = new Size(80, 36);
        SaveButton.TabIndex = 1;
        SaveButton.Text = "Save";
        SaveButton.UseVisualStyleBackColor = true;
        // 
        // ClearButton
        // 
        ClearButton.Name = "ClearButton";
        ClearButton.Size = new Size(80, 36);
        ClearButton.TabIndex = 2;
        ClearButton.Text = "Clear";
        ClearButton.UseVisualStyleBackColor = true;
        // 
        // ItemsCountButton
        // 
        ItemsCountButton.Name = "ItemsCountButton";
        ItemsCountButton.Size = new Size(50, 36);
        ItemsCountButton.TabIndex = 3;
        ItemsCountButton.Text = "0";
        ItemsCountButton.UseVisualStyleBackColor = true;
        // 
        // CartControl
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(TableLayoutPanel1);
        Name = "CartControl";
        Size = new Size(1000, 600);
        TableLayoutPanel1.ResumeLayout(false);
        TableLayoutPanel1.PerformLayout();
        OptionsFlowLayoutPanel.ResumeLayout(false);
        OptionsFlowLayoutPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)QuantityNumericUpDown).EndInit();
        ItemsPanel.ResumeLayout(false);
        ItemsPanel.PerformLayout();
        ButtonsFlowLayoutPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    internal TableLayoutPanel TableLayoutPanel1 = null!;
    private FlowLayoutPanel OptionsFlowLayoutPanel = null!;
    private Label QuantityLabel = null!;
    internal QuantityUpDown QuantityNumericUpDown = null!;
    internal CheckBox CartCheckBox = null!;
    internal CheckBox PaidCheckBox = null!;
    private Panel ItemsPanel = null!;
    internal FlowLayoutPanel ItemsFlowLayoutPanel = null!;
    internal TextBox SearchTextBox = null!;
    internal FlowLayoutPanel Panel1 = null!;
    private FlowLayoutPanel ButtonsFlowLayoutPanel = null!;
    internal Button SubmitButton = null!;
    internal Button SaveButton = null!;
    internal Button ClearButton = null!;
    internal Button ItemsCountButton = null!;
}
