using System.Drawing;
using System.Windows.Forms;

namespace FensatixUI.Pages
{
    partial class TransactionsPage
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            DeleteMenuItem = new ToolStripMenuItem();
            ReprintMenuItem1 = new ToolStripMenuItem();
            ViewMenuItem = new ToolStripMenuItem();
            ContextMenuStrip1 = new ContextMenuStrip(components);
            ToolStripLabel2 = new ToolStripLabel();
            ToolStripSeparator3 = new ToolStripSeparator();
            ItemComboBox = new ToolStripComboBox();
            ToolStripLabel4 = new ToolStripLabel();
            ToolStripSeparator2 = new ToolStripSeparator();
            UserComboBox = new ToolStripComboBox();
            ToolStripLabel3 = new ToolStripLabel();
            ToolStripSeparator1 = new ToolStripSeparator();
            PartyCombobox = new ToolStripComboBox();
            PartyLabel = new ToolStripLabel();
            ToolStripLabel1 = new ToolStripLabel();
            ToolStrip2 = new ToolStrip();
            toolStripLabel5 = new ToolStripLabel();
            LocationToolStripComboBox = new ToolStripComboBox();
            RestoreButton = new ToolStripButton();
            ToolStrip1 = new ToolStrip();
            TypeNameLabel = new ToolStripLabel();
            toolStripButton1 = new ToolStripButton();
            toolStripButton2 = new ToolStripButton();
            TableLayoutPanel1 = new TableLayoutPanel();
            ItemsDgv = new DataGridView();
            LocationColumn = new DataGridViewTextBoxColumn();
            IdColumn = new DataGridViewTextBoxColumn();
            PartyColumn = new DataGridViewTextBoxColumn();
            TotalColumn = new DataGridViewTextBoxColumn();
            StatusColumn = new DataGridViewTextBoxColumn();
            DateColumn = new DataGridViewTextBoxColumn();
            UserColumn = new DataGridViewTextBoxColumn();
            DiscountColumn = new DataGridViewTextBoxColumn();
            ProfitColumn = new DataGridViewTextBoxColumn();
            ToolTip1 = new ToolTip(components);
            label1 = new Label();
            label2 = new Label();
            label4 = new Label();
            ProfitLabel = new Label();
            CountLabel = new Label();
            TotalLabel = new Label();
            tableLayoutPanel2 = new TableLayoutPanel();
            GotoLast = new PictureBox();
            GotoNext = new PictureBox();
            GotoPrevious = new PictureBox();
            CurrentPageTextBox = new TextBox();
            GotoFirst = new PictureBox();
            TotalPagesLabel = new Label();
            progressBar1 = new ProgressBar();
            ContextMenuStrip1.SuspendLayout();
            ToolStrip2.SuspendLayout();
            ToolStrip1.SuspendLayout();
            TableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)ItemsDgv).BeginInit();
            tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)GotoLast).BeginInit();
            ((System.ComponentModel.ISupportInitialize)GotoNext).BeginInit();
            ((System.ComponentModel.ISupportInitialize)GotoPrevious).BeginInit();
            ((System.ComponentModel.ISupportInitialize)GotoFirst).BeginInit();
            SuspendLayout();
            // 
            // DeleteMenuItem
            // 
            DeleteMenuItem.Name = "DeleteMenuItem";
            DeleteMenuItem.Size = new Size(112, 22);
            DeleteMenuItem.Text = "Delete";
            DeleteMenuItem.Click += DeleteMenuItem_Click;
            // 
            // ReprintMenuItem1
            // 
            ReprintMenuItem1.Name = "ReprintMenuItem1";
            ReprintMenuItem1.Size = new Size(112, 22);
            ReprintMenuItem1.Text = "Reprint";
            ReprintMenuItem1.Click += ReprintMenuItem1_Click;
            // 
            // ViewMenuItem
            // 
            ViewMenuItem.Name = "ViewMenuItem";
            ViewMenuItem.Size = new Size(112, 22);
            ViewMenuItem.Text = "View";
            ViewMenuItem.Click += ViewMenuItem_Click;
            // 
            // ContextMenuStrip1
            // 
            ContextMenuStrip1.Items.AddRange(new ToolStripItem[] { ViewMenuItem, ReprintMenuItem1, DeleteMenuItem });
            ContextMenuStrip1.Name = "ContextMenuStrip1";
            ContextMenuStrip1.Size = new Size(113, 70);
            // 
            // ToolStripLabel2
            // 
            ToolStripLabel2.Name = "ToolStripLabel2";
            ToolStripLabel2.Size = new Size(58, 15);
            ToolStripLabel2.Text = "Start Date";
            // 
            // ToolStripSeparator3
            // 
            ToolStripSeparator3.Name = "ToolStripSeparator3";
            ToolStripSeparator3.Size = new Size(6, 25);
            // 
            // ItemComboBox
            // 
            ItemComboBox.Name = "ItemComboBox";
            ItemComboBox.Size = new Size(140, 23);
            ItemComboBox.SelectedIndexChanged += ItemComboBox_SelectedIndexChanged;
            // 
            // ToolStripLabel4
            // 
            ToolStripLabel4.Name = "ToolStripLabel4";
            ToolStripLabel4.Size = new Size(84, 24);
            ToolStripLabel4.Text = "Inventory Item";
            // 
            // ToolStripSeparator2
            // 
            ToolStripSeparator2.Name = "ToolStripSeparator2";
            ToolStripSeparator2.Size = new Size(6, 27);
            // 
            // UserComboBox
            // 
            UserComboBox.Name = "UserComboBox";
            UserComboBox.Size = new Size(140, 27);
            UserComboBox.SelectedIndexChanged += UserComboBox_SelectedIndexChanged;
            // 
            // ToolStripLabel3
            // 
            ToolStripLabel3.Name = "ToolStripLabel3";
            ToolStripLabel3.Size = new Size(30, 24);
            ToolStripLabel3.Text = "User";
            // 
            // ToolStripSeparator1
            // 
            ToolStripSeparator1.Name = "ToolStripSeparator1";
            ToolStripSeparator1.Size = new Size(6, 27);
            // 
            // PartyCombobox
            // 
            PartyCombobox.Name = "PartyCombobox";
            PartyCombobox.Size = new Size(140, 27);
            PartyCombobox.SelectedIndexChanged += PartyCombobox_SelectedIndexChanged;
            // 
            // PartyLabel
            // 
            PartyLabel.Name = "PartyLabel";
            PartyLabel.Size = new Size(34, 24);
            PartyLabel.Text = "Party";
            // 
            // ToolStripLabel1
            // 
            ToolStripLabel1.Name = "ToolStripLabel1";
            ToolStripLabel1.Size = new Size(41, 24);
            ToolStripLabel1.Text = "Filters:";
            // 
            // ToolStrip2
            // 
            ToolStrip2.Items.AddRange(new ToolStripItem[] { ToolStripLabel1, toolStripLabel5, LocationToolStripComboBox, PartyLabel, PartyCombobox, ToolStripSeparator1, ToolStripLabel3, UserComboBox, ToolStripSeparator2, ToolStripLabel4, ItemComboBox, ToolStripSeparator3, ToolStripLabel2 });
            ToolStrip2.Location = new Point(0, 51);
            ToolStrip2.Name = "ToolStrip2";
            ToolStrip2.Size = new Size(816, 27);
            ToolStrip2.TabIndex = 32;
            ToolStrip2.Text = "ToolStrip2";
            // 
            // toolStripLabel5
            // 
            toolStripLabel5.Name = "toolStripLabel5";
            toolStripLabel5.Size = new Size(70, 24);
            toolStripLabel5.Text = "Department";
            // 
            // LocationToolStripComboBox
            // 
            LocationToolStripComboBox.Name = "LocationToolStripComboBox";
            LocationToolStripComboBox.Size = new Size(121, 27);
            LocationToolStripComboBox.SelectedIndexChanged += LocationToolStripComboBox_SelectedIndexChanged;
            // 
            // RestoreButton
            // 
            RestoreButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            RestoreButton.ImageTransparentColor = Color.Magenta;
            RestoreButton.Name = "RestoreButton";
            RestoreButton.Size = new Size(97, 22);
            RestoreButton.Text = "Restore Window";
            // 
            // ToolStrip1
            // 
            ToolStrip1.Items.AddRange(new ToolStripItem[] { TypeNameLabel, RestoreButton, toolStripButton1, toolStripButton2 });
            ToolStrip1.Location = new Point(0, 26);
            ToolStrip1.Name = "ToolStrip1";
            ToolStrip1.Size = new Size(816, 25);
            ToolStrip1.TabIndex = 31;
            ToolStrip1.Text = "ToolStrip1";
            // 
            // TypeNameLabel
            // 
            TypeNameLabel.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            TypeNameLabel.Name = "TypeNameLabel";
            TypeNameLabel.Size = new Size(0, 22);
            // 
            // toolStripButton1
            // 
            toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButton1.Image = Properties.Resources.Print_16x;
            toolStripButton1.ImageTransparentColor = Color.Magenta;
            toolStripButton1.Name = "toolStripButton1";
            toolStripButton1.Size = new Size(23, 22);
            toolStripButton1.Text = "Print";
            // 
            // toolStripButton2
            // 
            toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButton2.Image = Properties.Resources.Export_16x;
            toolStripButton2.ImageTransparentColor = Color.Magenta;
            toolStripButton2.Name = "toolStripButton2";
            toolStripButton2.Size = new Size(23, 22);
            toolStripButton2.Text = "Export";
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            TableLayoutPanel1.ColumnCount = 3;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            TableLayoutPanel1.Controls.Add(ItemsDgv, 0, 0);
            TableLayoutPanel1.Location = new Point(22, 90);
            TableLayoutPanel1.Margin = new Padding(4, 3, 4, 3);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 1;
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            TableLayoutPanel1.Size = new Size(646, 356);
            TableLayoutPanel1.TabIndex = 30;
            // 
            // ItemsDgv
            // 
            ItemsDgv.AllowUserToAddRows = false;
            ItemsDgv.AllowUserToDeleteRows = false;
            ItemsDgv.AllowUserToResizeColumns = false;
            ItemsDgv.AllowUserToResizeRows = false;
            ItemsDgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            ItemsDgv.BackgroundColor = SystemColors.Control;
            ItemsDgv.BorderStyle = BorderStyle.None;
            ItemsDgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            ItemsDgv.Columns.AddRange(new DataGridViewColumn[] { LocationColumn, IdColumn, PartyColumn, TotalColumn, StatusColumn, DateColumn, UserColumn, DiscountColumn, ProfitColumn });
            TableLayoutPanel1.SetColumnSpan(ItemsDgv, 3);
            ItemsDgv.ContextMenuStrip = ContextMenuStrip1;
            ItemsDgv.Dock = DockStyle.Fill;
            ItemsDgv.Location = new Point(4, 3);
            ItemsDgv.Margin = new Padding(4, 3, 4, 3);
            ItemsDgv.Name = "ItemsDgv";
            ItemsDgv.ReadOnly = true;
            ItemsDgv.RowHeadersVisible = false;
            ItemsDgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            ItemsDgv.Size = new Size(638, 350);
            ItemsDgv.TabIndex = 15;
            ItemsDgv.CellFormatting += ItemsDgv_CellFormatting;
            // 
            // LocationColumn
            // 
            LocationColumn.DataPropertyName = "Location";
            LocationColumn.HeaderText = "Department";
            LocationColumn.Name = "LocationColumn";
            LocationColumn.ReadOnly = true;
            // 
            // IdColumn
            // 
            IdColumn.HeaderText = "ID";
            IdColumn.Name = "IdColumn";
            IdColumn.ReadOnly = true;
            // 
            // PartyColumn
            // 
            PartyColumn.FillWeight = 200F;
            PartyColumn.HeaderText = "Party";
            PartyColumn.Name = "PartyColumn";
            PartyColumn.ReadOnly = true;
            // 
            // TotalColumn
            // 
            TotalColumn.HeaderText = "Total";
            TotalColumn.Name = "TotalColumn";
            TotalColumn.ReadOnly = true;
            // 
            // StatusColumn
            // 
            StatusColumn.HeaderText = "Status";
            StatusColumn.Name = "StatusColumn";
            StatusColumn.ReadOnly = true;
            // 
            // DateColumn
            // 
            DateColumn.HeaderText = "Date and Time";
            DateColumn.Name = "DateColumn";
            DateColumn.ReadOnly = true;
            // 
            // UserColumn
            // 
            UserColumn.HeaderText = "Created By";
            UserColumn.Name = "UserColumn";
            UserColumn.ReadOnly = true;
            // 
            // DiscountColumn
            // 
            DiscountColumn.HeaderText = "Discount";
            DiscountColumn.Name = "DiscountColumn";
            DiscountColumn.ReadOnly = true;
            // 
            // ProfitColumn
            // 
            ProfitColumn.DataPropertyName = "Profit";
            ProfitColumn.HeaderText = "Profit";
            ProfitColumn.Name = "ProfitColumn";
            ProfitColumn.ReadOnly = true;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
            label1.ForeColor = Color.Maroon;
            label1.Location = new Point(676, 118);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new Size(44, 13);
            label1.TabIndex = 35;
            label1.Text = "Count:";
            label1.TextAlign = ContentAlignment.BottomLeft;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
            label2.ForeColor = Color.Maroon;
            label2.Location = new Point(676, 201);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new Size(40, 13);
            label2.TabIndex = 35;
            label2.Text = "Total:";
            label2.TextAlign = ContentAlignment.BottomLeft;
            // 
            // label4
            // 
            label4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label4.AutoSize = true;
            label4.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
            label4.ForeColor = Color.Maroon;
            label4.Location = new Point(676, 278);
            label4.Margin = new Padding(4, 0, 4, 0);
            label4.Name = "label4";
            label4.Size = new Size(41, 13);
            label4.TabIndex = 37;
            label4.Text = "Profit:";
            label4.TextAlign = ContentAlignment.BottomLeft;
            // 
            // ProfitLabel
            // 
            ProfitLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            ProfitLabel.AutoSize = true;
            ProfitLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            ProfitLabel.ForeColor = Color.Maroon;
            ProfitLabel.Location = new Point(676, 291);
            ProfitLabel.Margin = new Padding(4, 0, 4, 0);
            ProfitLabel.Name = "ProfitLabel";
            ProfitLabel.Size = new Size(88, 20);
            ProfitLabel.TabIndex = 36;
            ProfitLabel.Text = "Loading...";
            ProfitLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // CountLabel
            // 
            CountLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            CountLabel.AutoSize = true;
            CountLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            CountLabel.ForeColor = Color.Maroon;
            CountLabel.Location = new Point(676, 131);
            CountLabel.Margin = new Padding(4, 0, 4, 0);
            CountLabel.Name = "CountLabel";
            CountLabel.Size = new Size(88, 20);
            CountLabel.TabIndex = 35;
            CountLabel.Text = "Loading...";
            CountLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // TotalLabel
            // 
            TotalLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            TotalLabel.AutoSize = true;
            TotalLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            TotalLabel.ForeColor = Color.Maroon;
            TotalLabel.Location = new Point(676, 214);
            TotalLabel.Margin = new Padding(4, 0, 4, 0);
            TotalLabel.Name = "TotalLabel";
            TotalLabel.Size = new Size(88, 20);
            TotalLabel.TabIndex = 35;
            TotalLabel.Text = "Loading...";
            TotalLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            tableLayoutPanel2.ColumnCount = 6;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15F));
            tableLayoutPanel2.Controls.Add(GotoLast, 5, 0);
            tableLayoutPanel2.Controls.Add(GotoNext, 4, 0);
            tableLayoutPanel2.Controls.Add(GotoPrevious, 1, 0);
            tableLayoutPanel2.Controls.Add(CurrentPageTextBox, 2, 0);
            tableLayoutPanel2.Controls.Add(GotoFirst, 0, 0);
            tableLayoutPanel2.Controls.Add(TotalPagesLabel, 3, 0);
            tableLayoutPanel2.Location = new Point(22, 457);
            tableLayoutPanel2.Margin = new Padding(4, 3, 4, 3);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Size = new Size(273, 23);
            tableLayoutPanel2.TabIndex = 96;
            // 
            // GotoLast
            // 
            GotoLast.Dock = DockStyle.Fill;
            GotoLast.Image = Properties.Resources.GoToLast_16x;
            GotoLast.Location = new Point(231, 3);
            GotoLast.Name = "GotoLast";
            GotoLast.Size = new Size(39, 17);
            GotoLast.TabIndex = 11;
            GotoLast.TabStop = false;
            GotoLast.Click += GotoLast_Click;
            // 
            // GotoNext
            // 
            GotoNext.Dock = DockStyle.Fill;
            GotoNext.Image = Properties.Resources.Next_16x;
            GotoNext.Location = new Point(191, 3);
            GotoNext.Name = "GotoNext";
            GotoNext.Size = new Size(34, 17);
            GotoNext.TabIndex = 10;
            GotoNext.TabStop = false;
            GotoNext.Click += GotoNext_Click;
            // 
            // GotoPrevious
            // 
            GotoPrevious.Dock = DockStyle.Fill;
            GotoPrevious.Image = Properties.Resources.Previous_16x;
            GotoPrevious.Location = new Point(43, 3);
            GotoPrevious.Name = "GotoPrevious";
            GotoPrevious.Size = new Size(34, 17);
            GotoPrevious.TabIndex = 9;
            GotoPrevious.TabStop = false;
            GotoPrevious.Click += GotoPrevious_Click;
            // 
            // CurrentPageTextBox
            // 
            CurrentPageTextBox.BorderStyle = BorderStyle.None;
            CurrentPageTextBox.Dock = DockStyle.Fill;
            CurrentPageTextBox.Enabled = false;
            CurrentPageTextBox.Font = new Font("Microsoft Sans Serif", 10F);
            CurrentPageTextBox.Location = new Point(80, 3);
            CurrentPageTextBox.Margin = new Padding(0, 3, 0, 0);
            CurrentPageTextBox.Name = "CurrentPageTextBox";
            CurrentPageTextBox.Size = new Size(40, 16);
            CurrentPageTextBox.TabIndex = 6;
            // 
            // GotoFirst
            // 
            GotoFirst.Dock = DockStyle.Fill;
            GotoFirst.Image = Properties.Resources.GoToFirst_16x;
            GotoFirst.Location = new Point(3, 3);
            GotoFirst.Name = "GotoFirst";
            GotoFirst.Size = new Size(34, 17);
            GotoFirst.TabIndex = 8;
            GotoFirst.TabStop = false;
            GotoFirst.Click += GotoFirst_Click;
            // 
            // TotalPagesLabel
            // 
            TotalPagesLabel.AutoSize = true;
            TotalPagesLabel.Dock = DockStyle.Fill;
            TotalPagesLabel.Font = new Font("Segoe UI", 10F);
            TotalPagesLabel.Location = new Point(123, 0);
            TotalPagesLabel.Name = "TotalPagesLabel";
            TotalPagesLabel.Size = new Size(62, 23);
            TotalPagesLabel.TabIndex = 12;
            TotalPagesLabel.Text = "of 1";
            // 
            // progressBar1
            // 
            progressBar1.Dock = DockStyle.Top;
            progressBar1.Location = new Point(0, 78);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(816, 5);
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.TabIndex = 97;
            // 
            // TransactionsPage
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(progressBar1);
            Controls.Add(tableLayoutPanel2);
            Controls.Add(ProfitLabel);
            Controls.Add(label4);
            Controls.Add(TotalLabel);
            Controls.Add(label2);
            Controls.Add(CountLabel);
            Controls.Add(label1);
            Controls.Add(ToolStrip2);
            Controls.Add(ToolStrip1);
            Controls.Add(TableLayoutPanel1);
            Name = "TransactionsPage";
            Padding = new Padding(0, 26, 0, 0);
            Size = new Size(816, 489);
            ContextMenuStrip1.ResumeLayout(false);
            ToolStrip2.ResumeLayout(false);
            ToolStrip2.PerformLayout();
            ToolStrip1.ResumeLayout(false);
            ToolStrip1.PerformLayout();
            TableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)ItemsDgv).EndInit();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)GotoLast).EndInit();
            ((System.ComponentModel.ISupportInitialize)GotoNext).EndInit();
            ((System.ComponentModel.ISupportInitialize)GotoPrevious).EndInit();
            ((System.ComponentModel.ISupportInitialize)GotoFirst).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        internal ToolStripMenuItem DeleteMenuItem;
        internal ToolStripMenuItem ReprintMenuItem1;
        internal ToolStripMenuItem ViewMenuItem;
        internal ContextMenuStrip ContextMenuStrip1;
        internal ToolStripLabel ToolStripLabel2;
        internal ToolStripSeparator ToolStripSeparator3;
        internal ToolStripComboBox ItemComboBox;
        internal ToolStripLabel ToolStripLabel4;
        internal ToolStripSeparator ToolStripSeparator2;
        internal ToolStripComboBox UserComboBox;
        internal ToolStripLabel ToolStripLabel3;
        internal ToolStripSeparator ToolStripSeparator1;
        internal ToolStripComboBox PartyCombobox;
        internal ToolStripLabel PartyLabel;
        internal ToolStripLabel ToolStripLabel1;
        internal ToolStrip ToolStrip2;
        internal ToolStripButton RestoreButton;
        internal ToolStrip ToolStrip1;
        internal TableLayoutPanel TableLayoutPanel1;
        internal DataGridView ItemsDgv;
        internal ToolTip ToolTip1;
        private ToolStripLabel TypeNameLabel;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        internal Label label1;
        internal Label label2;
        internal Label CountLabel;
        internal Label TotalLabel;
        private ToolStripLabel toolStripLabel5;
        private DataGridViewTextBoxColumn LocationColumn;
        private DataGridViewTextBoxColumn IdColumn;
        private DataGridViewTextBoxColumn PartyColumn;
        private DataGridViewTextBoxColumn TotalColumn;
        private DataGridViewTextBoxColumn DateColumn;
        private DataGridViewTextBoxColumn UserColumn;
        private DataGridViewTextBoxColumn ProfitColumn;
        internal Label ProfitLabel;
        internal Label label4;
        internal ToolStripComboBox LocationToolStripComboBox;
        private DataGridViewTextBoxColumn DiscountColumn;
        private DataGridViewTextBoxColumn StatusColumn;
        internal TableLayoutPanel tableLayoutPanel2;
        private PictureBox GotoLast;
        private PictureBox GotoNext;
        private PictureBox GotoPrevious;
        internal TextBox CurrentPageTextBox;
        private PictureBox GotoFirst;
        private Label TotalPagesLabel;
        private ProgressBar progressBar1;
    }
}
