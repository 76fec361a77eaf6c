namespace FensatixUI.Controls
{
    partial class NewDrugProductControl
    {
        private System.ComponentModel.IContainer? components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
        	BTNAddInventory = new System.Windows.Forms.Button();
        	BTNClose = new System.Windows.Forms.Button();
        	BTNSave = new System.Windows.Forms.Button();
        	label14 = new System.Windows.Forms.Label();
        	FLPItems = new System.Windows.Forms.FlowLayoutPanel();
        	label13 = new System.Windows.Forms.Label();
        	label12 = new System.Windows.Forms.Label();
        	label11 = new System.Windows.Forms.Label();
        	label10 = new System.Windows.Forms.Label();
        	label9 = new System.Windows.Forms.Label();
        	label8 = new System.Windows.Forms.Label();
        	label7 = new System.Windows.Forms.Label();
        	label6 = new System.Windows.Forms.Label();
        	label1 = new System.Windows.Forms.Label();
        	NUDDefaultMarkup = new System.Windows.Forms.NumericUpDown();
        	NUDOpeningBalance = new System.Windows.Forms.NumericUpDown();
        	NUDCurrentBalance = new System.Windows.Forms.NumericUpDown();
        	NUDEmergencyOrderLevel = new System.Windows.Forms.NumericUpDown();
        	NUDOptimumQuantity = new System.Windows.Forms.NumericUpDown();
        	TBXBarcode = new System.Windows.Forms.TextBox();
        	CBXGroup = new System.Windows.Forms.ComboBox();
        	CHKIsinactive = new System.Windows.Forms.CheckBox();
        	NUDOrderLevel = new System.Windows.Forms.NumericUpDown();
        	TBXName = new System.Windows.Forms.TextBox();
        	label2 = new System.Windows.Forms.Label();
        	ManufacturerLabel = new System.Windows.Forms.Label();
        	MarketerTextBox = new System.Windows.Forms.TextBox();
        	ManufacturerTextBox = new System.Windows.Forms.TextBox();
        	label3 = new System.Windows.Forms.Label();
        	ConstituentsListBox = new System.Windows.Forms.ListBox();
        	ClassesListBox = new System.Windows.Forms.ListBox();
        	label4 = new System.Windows.Forms.Label();
        	ConstituentsComboBox = new System.Windows.Forms.ComboBox();
        	ClassesComboBox = new System.Windows.Forms.ComboBox();
        	AddConstituentButton = new System.Windows.Forms.Button();
        	AddClassButton = new System.Windows.Forms.Button();
        	DosageFormComboBox = new System.Windows.Forms.ComboBox();
        	label5 = new System.Windows.Forms.Label();
        	label15 = new System.Windows.Forms.Label();
        	CountryTextBox = new System.Windows.Forms.TextBox();
        	IsBrandedCheckBox = new System.Windows.Forms.CheckBox();
        	((System.ComponentModel.ISupportInitialize)NUDDefaultMarkup).BeginInit();
        	((System.ComponentModel.ISupportInitialize)NUDOpeningBalance).BeginInit();
        	((System.ComponentModel.ISupportInitialize)NUDCurrentBalance).BeginInit();
        	((System.ComponentModel.ISupportInitialize)NUDEmergencyOrderLevel).BeginInit();
        	((System.ComponentModel.ISupportInitialize)NUDOptimumQuantity).BeginInit();
        	((System.ComponentModel.ISupportInitialize)NUDOrderLevel).BeginInit();
        	SuspendLayout();
        	// 
        	// BTNAddInventory
        	// 
        	BTNAddInventory.Image = FensatixUI.Properties.Resources.Add_16x;
        	BTNAddInventory.Location = new System.Drawing.Point(614, 12);
        	BTNAddInventory.Name = "BTNAddInventory";
        	BTNAddInventory.Size = new System.Drawing.Size(30, 23);
        	BTNAddInventory.TabIndex = 41;
        	BTNAddInventory.UseVisualStyleBackColor = true;
        	BTNAddInventory.Click += BTNAddInventory_Click;
        	// 
        	// BTNClose
        	// 
        	BTNClose.ForeColor = System.Drawing.Color.Black;
        	BTNClose.Location = new System.Drawing.Point(100, 533);
        	BTNClose.Name = "BTNClose";
        	BTNClose.Size = new System.Drawing.Size(70, 23);
        	BTNClose.TabIndex = 39;
        	BTNClose.Text = "Close";
        	BTNClose.UseVisualStyleBackColor = true;
        	BTNClose.Click += BTNClose_Click;
        	// 
        	// BTNSave
        	// 
        	BTNSave.ForeColor = System.Drawing.Color.Black;
        	BTNSave.Location = new System.Drawing.Point(24, 534);
        	BTNSave.Name = "BTNSave";
        	BTNSave.Size = new System.Drawing.Size(70, 23);
        	BTNSave.TabIndex = 37;
        	BTNSave.Text = "Save";
        	BTNSave.UseVisualStyleBackColor = true;
        	BTNSave.Click += BTNSave_Click;
        	// 
        	// label14
        	// 
        	label14.AutoSize = true;
        	label14.Location = new System.Drawing.Point(519, 12);
        	label14.Name = "label14";
        	label14.Size = new System.Drawing.Size(89, 15);
        	label14.TabIndex = 52;
        	label14.Text = "Inventory Items";
        	// 
        	// FLPItems
        	// 
        	FLPItems.AutoScroll = true;
        	FLPItems.BackColor = System.Drawing.Color.RoyalBlue;
        	FLPItems.FlowDirection = System.Windows.Forms.FlowDirection.BottomUp;
        	FLPItems.Location = new System.Drawing.Point(519, 41);
        	FLPItems.Name = "FLPItems";
        	FLPItems.Size = new System.Drawing.Size(314, 475);
        	FLPItems.TabIndex = 51;
        	FLPItems.WrapContents = false;
        	// 
        	// label13
        	// 
        	label13.AutoSize = true;
        	label13.Location = new System.Drawing.Point(27, 456);
        	label13.Name = "label13";
        	label13.Size = new System.Drawing.Size(68, 15);
        	label13.TabIndex = 50;
        	label13.Text = "Ref Markup";
        	// 
        	// label12
        	// 
        	label12.AutoSize = true;
        	label12.Location = new System.Drawing.Point(27, 404);
        	label12.Name = "label12";
        	label12.Size = new System.Drawing.Size(97, 15);
        	label12.TabIndex = 49;
        	label12.Text = "Opening Balance";
        	// 
        	// label11
        	// 
        	label11.AutoSize = true;
        	label11.Location = new System.Drawing.Point(27, 352);
        	label11.Name = "label11";
        	label11.Size = new System.Drawing.Size(91, 15);
        	label11.TabIndex = 48;
        	label11.Text = "Current Balance";
        	// 
        	// label10
        	// 
        	label10.AutoSize = true;
        	label10.Location = new System.Drawing.Point(27, 302);
        	label10.Name = "label10";
        	label10.Size = new System.Drawing.Size(129, 15);
        	label10.TabIndex = 47;
        	label10.Text = "Emergency Order Level";
        	// 
        	// label9
        	// 
        	label9.AutoSize = true;
        	label9.Location = new System.Drawing.Point(27, 248);
        	label9.Name = "label9";
        	label9.Size = new System.Drawing.Size(108, 15);
        	label9.TabIndex = 46;
        	label9.Text = "Optimum Quantity";
        	// 
        	// label8
        	// 
        	label8.AutoSize = true;
        	label8.Location = new System.Drawing.Point(27, 196);
        	label8.Name = "label8";
        	label8.Size = new System.Drawing.Size(67, 15);
        	label8.TabIndex = 45;
        	label8.Text = "Order Level";
        	// 
        	// label7
        	// 
        	label7.AutoSize = true;
        	label7.Location = new System.Drawing.Point(27, 124);
        	label7.Name = "label7";
        	label7.Size = new System.Drawing.Size(40, 15);
        	label7.TabIndex = 44;
        	label7.Text = "Group";
        	// 
        	// label6
        	// 
        	label6.AutoSize = true;
        	label6.Location = new System.Drawing.Point(27, 65);
        	label6.Name = "label6";
        	label6.Size = new System.Drawing.Size(50, 15);
        	label6.TabIndex = 43;
        	label6.Text = "Barcode";
        	// 
        	// label1
        	// 
        	label1.AutoSize = true;
        	label1.Location = new System.Drawing.Point(27, 12);
        	label1.Name = "label1";
        	label1.Size = new System.Drawing.Size(39, 15);
        	label1.TabIndex = 42;
        	label1.Text = "Name";
        	// 
        	// NUDDefaultMarkup
        	// 
        	NUDDefaultMarkup.DecimalPlaces = 2;
        	NUDDefaultMarkup.Location = new System.Drawing.Point(27, 474);
        	NUDDefaultMarkup.Name = "NUDDefaultMarkup";
        	NUDDefaultMarkup.Size = new System.Drawing.Size(120, 23);
        	NUDDefaultMarkup.TabIndex = 36;
        	// 
        	// NUDOpeningBalance
        	// 
        	NUDOpeningBalance.Enabled = false;
        	NUDOpeningBalance.Location = new System.Drawing.Point(27, 422);
        	NUDOpeningBalance.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
        	NUDOpeningBalance.Name = "NUDOpeningBalance";
        	NUDOpeningBalance.Size = new System.Drawing.Size(120, 23);
        	NUDOpeningBalance.TabIndex = 40;
        	// 
        	// NUDCurrentBalance
        	// 
        	NUDCurrentBalance.Enabled = false;
        	NUDCurrentBalance.Location = new System.Drawing.Point(27, 370);
        	NUDCurrentBalance.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
        	NUDCurrentBalance.Minimum = new decimal(new int[] { 1000000000, 0, 0, int.MinValue });
        	NUDCurrentBalance.Name = "NUDCurrentBalance";
        	NUDCurrentBalance.Size = new System.Drawing.Size(120, 23);
        	NUDCurrentBalance.TabIndex = 38;
        	// 
        	// NUDEmergencyOrderLevel
        	// 
        	NUDEmergencyOrderLevel.Location = new System.Drawing.Point(27, 318);
        	NUDEmergencyOrderLevel.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
        	NUDEmergencyOrderLevel.Name = "NUDEmergencyOrderLevel";
        	NUDEmergencyOrderLevel.Size = new System.Drawing.Size(120, 23);
        	NUDEmergencyOrderLevel.TabIndex = 35;
        	// 
        	// NUDOptimumQuantity
        	// 
        	NUDOptimumQuantity.Location = new System.Drawing.Point(27, 266);
        	NUDOptimumQuantity.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
        	NUDOptimumQuantity.Name = "NUDOptimumQuantity";
        	NUDOptimumQuantity.Size = new System.Drawing.Size(120, 23);
        	NUDOptimumQuantity.TabIndex = 34;
        	// 
        	// TBXBarcode
        	// 
        	TBXBarcode.Location = new System.Drawing.Point(27, 83);
        	TBXBarcode.Name = "TBXBarcode";
        	TBXBarcode.Size = new System.Drawing.Size(202, 23);
        	TBXBarcode.TabIndex = 31;
        	// 
        	// CBXGroup
        	// 
        	CBXGroup.FormattingEnabled = true;
        	CBXGroup.Location = new System.Drawing.Point(27, 143);
        	CBXGroup.Name = "CBXGroup";
        	CBXGroup.Size = new System.Drawing.Size(202, 23);
        	CBXGroup.TabIndex = 32;
        	CBXGroup.SelectedIndexChanged += CBXGroup_SelectedIndexChanged;
        	// 
        	// CHKIsinactive
        	// 
        	CHKIsinactive.AutoSize = true;
        	CHKIsinactive.Location = new System.Drawing.Point(27, 174);
        	CHKIsinactive.Name = "CHKIsinactive";
        	CHKIsinactive.Size = new System.Drawing.Size(67, 19);
        	CHKIsinactive.TabIndex = 30;
        	CHKIsinactive.Text = "Inactive";
        	CHKIsinactive.UseVisualStyleBackColor = true;
        	// 
        	// NUDOrderLevel
        	// 
        	NUDOrderLevel.Location = new System.Drawing.Point(27, 214);
        	NUDOrderLevel.Maximum = new decimal(new int[] { 1000000000, 0, 0, 0 });
        	NUDOrderLevel.Name = "NUDOrderLevel";
        	NUDOrderLevel.Size = new System.Drawing.Size(120, 23);
        	NUDOrderLevel.TabIndex = 33;
        	// 
        	// TBXName
        	// 
        	TBXName.Location = new System.Drawing.Point(27, 30);
        	TBXName.Name = "TBXName";
        	TBXName.Size = new System.Drawing.Size(202, 23);
        	TBXName.TabIndex = 29;
        	// 
        	// label2
        	// 
        	label2.AutoSize = true;
        	label2.Location = new System.Drawing.Point(275, 125);
        	label2.Name = "label2";
        	label2.Size = new System.Drawing.Size(54, 15);
        	label2.TabIndex = 56;
        	label2.Text = "Marketer";
        	// 
        	// ManufacturerLabel
        	// 
        	ManufacturerLabel.AutoSize = true;
        	ManufacturerLabel.Location = new System.Drawing.Point(275, 12);
        	ManufacturerLabel.Name = "ManufacturerLabel";
        	ManufacturerLabel.Size = new System.Drawing.Size(79, 15);
        	ManufacturerLabel.TabIndex = 55;
        	ManufacturerLabel.Text = "Manufacturer";
        	// 
        	// MarketerTextBox
        	// 
        	MarketerTextBox.Location = new System.Drawing.Point(275, 143);
        	MarketerTextBox.Name = "MarketerTextBox";
        	MarketerTextBox.Size = new System.Drawing.Size(202, 23);
        	MarketerTextBox.TabIndex = 54;
        	// 
        	// ManufacturerTextBox
        	// 
        	ManufacturerTextBox.Location = new System.Drawing.Point(275, 30);
        	ManufacturerTextBox.Name = "ManufacturerTextBox";
        	ManufacturerTextBox.Size = new System.Drawing.Size(202, 23);
        	ManufacturerTextBox.TabIndex = 53;
        	// 
        	// label3
        	// 
        	label3.AutoSize = true;
        	label3.Location = new System.Drawing.Point(275, 238);
        	label3.Name = "label3";
        	label3.Size = new System.Drawing.Size(74, 15);
        	label3.TabIndex = 58;
        	label3.Text = "Constituents";
        	// 
        	// ConstituentsListBox
        	// 
        	ConstituentsListBox.FormattingEnabled = true;
        	ConstituentsListBox.ItemHeight = 15;
        	ConstituentsListBox.Location = new System.Drawing.Point(275, 280);
        	ConstituentsListBox.Name = "ConstituentsListBox";
        	ConstituentsListBox.Size = new System.Drawing.Size(202, 94);
        	ConstituentsListBox.TabIndex = 59;
        	// 
        	// ClassesListBox
        	// 
        	ClassesListBox.FormattingEnabled = true;
        	ClassesListBox.ItemHeight = 15;
        	ClassesListBox.Location = new System.Drawing.Point(275, 427);
        	ClassesListBox.Name = "ClassesListBox";
        	ClassesListBox.Size = new System.Drawing.Size(202, 94);
        	ClassesListBox.TabIndex = 61;
        	// 
        	// label4
        	// 
        	label4.AutoSize = true;
        	label4.Location = new System.Drawing.Point(275, 385);
        	label4.Name = "label4";
        	label4.Size = new System.Drawing.Size(45, 15);
        	label4.TabIndex = 60;
        	label4.Text = "Classes";
        	// 
        	// ConstituentsComboBox
        	// 
        	ConstituentsComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        	ConstituentsComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
        	ConstituentsComboBox.FormattingEnabled = true;
        	ConstituentsComboBox.Location = new System.Drawing.Point(275, 256);
        	ConstituentsComboBox.Name = "ConstituentsComboBox";
        	ConstituentsComboBox.Size = new System.Drawing.Size(143, 23);
        	ConstituentsComboBox.TabIndex = 62;
        	// 
        	// ClassesComboBox
        	// 
        	ClassesComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        	ClassesComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
        	ClassesComboBox.FormattingEnabled = true;
        	ClassesComboBox.Location = new System.Drawing.Point(275, 403);
        	ClassesComboBox.Name = "ClassesComboBox";
        	ClassesComboBox.Size = new System.Drawing.Size(143, 23);
        	ClassesComboBox.TabIndex = 63;
        	// 
        	// AddConstituentButton
        	// 
        	AddConstituentButton.Location = new System.Drawing.Point(424, 255);
        	AddConstituentButton.Name = "AddConstituentButton";
        	AddConstituentButton.Size = new System.Drawing.Size(53, 23);
        	AddConstituentButton.TabIndex = 64;
        	AddConstituentButton.Text = "Add";
        	AddConstituentButton.UseVisualStyleBackColor = true;
        	AddConstituentButton.Click += AddConstituentButton_Click;
        	// 
        	// AddClassButton
        	// 
        	AddClassButton.Location = new System.Drawing.Point(424, 403);
        	AddClassButton.Name = "AddClassButton";
        	AddClassButton.Size = new System.Drawing.Size(53, 23);
        	AddClassButton.TabIndex = 65;
        	AddClassButton.Text = "Add";
        	AddClassButton.UseVisualStyleBackColor = true;
        	AddClassButton.Click += AddClassButton_Click;
        	// 
        	// DosageFormComboBox
        	// 
        	DosageFormComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        	DosageFormComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
        	DosageFormComboBox.FormattingEnabled = true;
        	DosageFormComboBox.Location = new System.Drawing.Point(275, 203);
        	DosageFormComboBox.Name = "DosageFormComboBox";
        	DosageFormComboBox.Size = new System.Drawing.Size(202, 23);
        	DosageFormComboBox.TabIndex = 67;
        	// 
        	// label5
        	// 
        	label5.AutoSize = true;
        	label5.Location = new System.Drawing.Point(272, 184);
        	label5.Name = "label5";
        	label5.Size = new System.Drawing.Size(77, 15);
        	label5.TabIndex = 66;
        	label5.Text = "Dosage Form";
        	// 
        	// label15
        	// 
        	label15.AutoSize = true;
        	label15.Location = new System.Drawing.Point(275, 65);
        	label15.Name = "label15";
        	label15.Size = new System.Drawing.Size(128, 15);
        	label15.TabIndex = 69;
        	label15.Text = "Country Manufactured";
        	// 
        	// CountryTextBox
        	// 
        	CountryTextBox.Location = new System.Drawing.Point(275, 83);
        	CountryTextBox.Name = "CountryTextBox";
        	CountryTextBox.Size = new System.Drawing.Size(202, 23);
        	CountryTextBox.TabIndex = 68;
        	// 
        	// IsBrandedCheckBox
        	// 
        	IsBrandedCheckBox.AutoSize = true;
        	IsBrandedCheckBox.Location = new System.Drawing.Point(275, 533);
        	IsBrandedCheckBox.Name = "IsBrandedCheckBox";
        	IsBrandedCheckBox.Size = new System.Drawing.Size(70, 19);
        	IsBrandedCheckBox.TabIndex = 70;
        	IsBrandedCheckBox.Text = "Branded";
        	IsBrandedCheckBox.UseVisualStyleBackColor = true;
        	// 
        	// NewDrugProductControl
        	// 
        	AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        	AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	BackColor = System.Drawing.Color.RoyalBlue;
        	Controls.Add(IsBrandedCheckBox);
        	Controls.Add(label15);
        	Controls.Add(CountryTextBox);
        	Controls.Add(DosageFormComboBox);
        	Controls.Add(label5);
        	Controls.Add(AddClassButton);
        	Controls.Add(AddConstituentButton);
        	Controls.Add(ClassesComboBox);
        	Controls.Add(ConstituentsComboBox);
        	Controls.Add(ClassesListBox);
        	Controls.Add(label4);
        	Controls.Add(ConstituentsListBox);
        	Controls.Add(label3);
        	Controls.Add(label2);
        	Controls.Add(ManufacturerLabel);
        	Controls.Add(MarketerTextBox);
        	Controls.Add(ManufacturerTextBox);
        	Controls.Add(BTNAddInventory);
        	Controls.Add(BTNClose);
        	Controls.Add(BTNSave);
        	Controls.Add(label14);
        	Controls.Add(FLPItems);
        	Controls.Add(label13);
        	Controls.Add(label12);
        	Controls.Add(label11);
        	Controls.Add(label10);
        	Controls.Add(label9);
        	Controls.Add(label8);
        	Controls.Add(label7);
        	Controls.Add(label6);
        	Controls.Add(label1);
        	Controls.Add(NUDDefaultMarkup);
        	Controls.Add(NUDOpeningBalance);
        	Controls.Add(NUDCurrentBalance);
        	Controls.Add(NUDEmergencyOrderLevel);
        	Controls.Add(NUDOptimumQuantity);
        	Controls.Add(TBXBarcode);
        	Controls.Add(CBXGroup);
        	Controls.Add(CHKIsinactive);
        	Controls.Add(NUDOrderLevel);
        	Controls.Add(TBXName);
        	Name = "NewDrugProductControl";
        	Size = new System.Drawing.Size(857, 569);
        	((System.ComponentModel.ISupportInitialize)NUDDefaultMarkup).EndInit();
        	((System.ComponentModel.ISupportInitialize)NUDOpeningBalance).EndInit();
        	((System.ComponentModel.ISupportInitialize)NUDCurrentBalance).EndInit();
        	((System.ComponentModel.ISupportInitialize)NUDEmergencyOrderLevel).EndInit();
        	((System.ComponentModel.ISupportInitialize)NUDOptimumQuantity).EndInit();
        	((System.ComponentModel.ISupportInitialize)NUDOrderLevel).EndInit();
        	ResumeLayout(false);
        	PerformLayout();
        }

        private System.Windows.Forms.Button BTNAddInventory;
        private System.Windows.Forms.Button BTNClose;
        private System.Windows.Forms.Button BTNSave;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.FlowLayoutPanel FLPItems;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown NUDDefaultMarkup;
        private System.Windows.Forms.NumericUpDown NUDOpeningBalance;
        private System.Windows.Forms.NumericUpDown NUDCurrentBalance;
        private System.Windows.Forms.NumericUpDown NUDEmergencyOrderLevel;
        private System.Windows.Forms.NumericUpDown NUDOptimumQuantity;
        private System.Windows.Forms.TextBox TBXBarcode;
        private System.Windows.Forms.ComboBox CBXGroup;
        private System.Windows.Forms.CheckBox CHKIsinactive;
        private System.Windows.Forms.NumericUpDown NUDOrderLevel;
        private System.Windows.Forms.TextBox TBXName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label ManufacturerLabel;
        private System.Windows.Forms.TextBox MarketerTextBox;
        private System.Windows.Forms.TextBox ManufacturerTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListBox ConstituentsListBox;
        private System.Windows.Forms.ListBox ClassesListBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox ConstituentsComboBox;
        private System.Windows.Forms.ComboBox ClassesComboBox;
        private System.Windows.Forms.Button AddConstituentButton;
        private System.Windows.Forms.Button AddClassButton;
        private System.Windows.Forms.ComboBox DosageFormComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox CountryTextBox;
        private System.Windows.Forms.CheckBox IsBrandedCheckBox;
    }
}
