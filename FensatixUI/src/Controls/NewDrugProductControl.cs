/*
 * Provides a form for creating or editing a drug product. The constructor fills the pick lists
 * from repository data, then loads an existing product's dosage form, ingredients, classes and
 * inventory items for the session location. Setting Product binds most controls two-way to the
 * product's properties. Constituents and classes are kept in local BindingLists and copied into
 * the product only on save. Save either builds and inserts a new DrugProduct from the control
 * values or pushes the lists into the bound product and updates it. Inventory items can be added
 * only once a product exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Fensatix.Core;
using Fensatix.DataAccess.Inventory;
using Fensatix.DataAccess.Pharmacy;

namespace FensatixUI.Controls
{
    public partial class NewDrugProductControl : UserControl
    {
        /// <summary>
        /// Backing field; CBXGroup_SelectedIndexChanged reads it directly so group changes reach
        /// the product.
        /// </summary>
        DrugProduct? _product;
        /// <summary>
        /// A non-null value is stored and the controls are bound to its properties, so edits write
        /// straight into the object. Null is ignored, which leaves any earlier product and its
        /// bindings in place.
        /// </summary>
        public DrugProduct? Product {
            get => _product;
            set{
                if (value is not null){
                    _product=value;
                    TBXName.DataBindings.Add("Text",Product,"Name");
                    ManufacturerTextBox.DataBindings.Add("Text",Product,"Manufacturer");
                    CountryTextBox.DataBindings.Add("Text",Product,"CountryManufactured");
                    MarketerTextBox.DataBindings.Add("Text",Product,"MAHolder");
                    NUDOrderLevel.DataBindings.Add("Value",Product,"OrderLevel");
                    NUDEmergencyOrderLevel.DataBindings.Add("Value",Product,"EmergencyOrderLevel");
                    NUDOptimumQuantity.DataBindings.Add("Value",Product,"OptimumQuantity");
                    NUDOpeningBalance.DataBindings.Add("Value",Product,"OpeningBalance");
                    // This value is not bound. It is computed once for the session's location and
                    // assigned here.
                    NUDCurrentBalance.Value=value.GetCurrentBalanceAtLocation(Fensatix.Core.ActivitySession.CurrentSession.Location.ID);
                    NUDDefaultMarkup.DataBindings.Add("Value",Product,"DefaultMarkUpPercent");
                    CHKIsinactive.DataBindings.Add("Checked",Product,"IsInactive");
                    IsBrandedCheckBox.DataBindings.Add("Checked",Product,"IsBranded");
                    TBXBarcode.DataBindings.Add("Text",Product,"Barcode");
                    CBXGroup.DataBindings.Add("Text",Product,"Group");
                    // The add-inventory button's Enabled state follows the product's Active
                    // property.
                    BTNAddInventory.DataBindings.Add("Enabled",Product,"Active");
                    }
            }
        }
        public DrugProduct? ProductCopy{get;set;}
        /// <summary>
        /// These are working copies of ingredients and classes. They are BindingLists so that
        /// additions show in the list boxes at once.
        /// </summary>
        BindingList<IDrug> constituents;
        BindingList<string> classes;
        public NewDrugProductControl(DrugProduct? product=null)
        {
            InitializeComponent();
            // Group choices come from the active groups and are matched by their Name property.
            CBXGroup.DataSource=Fensatix.DataAccess.Inventory.ItemGroupSqlRepository.ActiveGroups;
            CBXGroup.ValueMember="Name";
            ConstituentsComboBox.Items.AddRange(DrugSqlRepository.KnownDrugs.ToArray());
            ClassesComboBox.Items.AddRange(DrugSqlRepository.KnownClasses.ToArray());
            DosageFormComboBox.DataSource=DrugSqlRepository.AvailableDosageForms;
            CBXGroup.ValueMember="Name";
            constituents=new BindingList<IDrug>(){};
            classes=new BindingList<string>(){};
            ConstituentsListBox.DataSource=constituents;
            ClassesListBox.DataSource=classes;
            // The default group is selected before Product is assigned, so a new product starts
            // with it. For an existing product, the Group binding added afterwards takes over.
            CBXGroup.SelectedValue=Fensatix.DataAccess.Inventory.ItemGroupSqlRepository.Default.Name;
            Product=product;
            if (Product is not null){
                // IndexOf returns -1 when the product's form is not in the list, which leaves
                // nothing selected.
                DosageFormComboBox.SelectedIndex=Fensatix.DataAccess.Pharmacy.DrugSqlRepository.AvailableDosageForms.IndexOf(Product.DosageForm);
                foreach (var item in Product.ActiveIngredients)
                {
                    constituents.Add(item);
                }
                foreach (var item in Product.Classes)
                {
                    classes.Add(item);
                }
                // Each item at the current location gets its own panel, 10 pixels narrower than
                // FLPItems. The flow is bottom-up, so later items stack above earlier ones.
                var items=Product.GetInventoryItemsByLocation(Fensatix.Core.ActivitySession.CurrentSession.Location.ID);
                if (items is not null && items.Count()>0){
                    foreach (var item in items)
                    {
                    var t= new NewInventoryItemControl(Product,item){
                        Margin= new(){Left=0,Top=10,Right=0,Bottom=10},
                        Width=FLPItems.Width-10
                    };
                    FLPItems.Controls.Add(t);
                    }
                }
            }
        }

        /// <summary>
        /// This is an async void handler, so each branch catches its own exceptions and shows them
        /// in a message box instead of letting them escape.
        /// </summary>
        private async void BTNSave_Click(object sender, EventArgs e)
        {
            if (Product is null){
                // Whitespace-only barcode is stored as null. Only once it is saved does the new
                // object become Product, binding the controls to it, so a later save takes the
                // update branch; after a failed save the next one saves a new object again.
                var product= new DrugProduct(TBXName.Text,Fensatix.Core.ActivitySession.CurrentSession.HostUser.ID,CBXGroup.Text,(int)NUDOpeningBalance.Value)
                {
                    Barcode= string.IsNullOrWhiteSpace(TBXBarcode.Text)?null:TBXBarcode.Text,
                    OrderLevel=(int)NUDOrderLevel.Value,
                    OptimumQuantity=(int)NUDOptimumQuantity.Value,
                    EmergencyOrderLevel=(int)NUDEmergencyOrderLevel.Value,
                    DefaultMarkUpPercent=NUDDefaultMarkup.Value,
                    IsInactive=CHKIsinactive.Checked,
                    IsBranded=IsBrandedCheckBox.Checked,
                    Classes=new List<string>(classes),
                    ActiveIngredients =new List<IDrug>(constituents),
                    DosageForm=DosageFormComboBox.Text,
                    MAHolder=MarketerTextBox.Text,
                    CountryManufactured=CountryTextBox.Text,
                    Manufacturer=ManufacturerTextBox.Text
                };
            try{
            var response = await new DrugProductSqlRepository().SaveAsync(product);
            // On a false Status the repository's message is shown and Product stays null.
            if(response.Status){ Product = product; MessageBox.Show("Success!", "Galrirex Says: ");}
            else MessageBox.Show(response.Response, "Galrirex Says: ");
            }catch (Exception ex){
                MessageBox.Show(ex.Message+": Failed", "Galrirex Says: ");
            }
            }else{
                // Bound fields are already in Product. Only the dosage form and the two lists are
                // unbound, so they are copied here. The lists are cleared and refilled so the
                // product matches the list boxes exactly.
                Product.DosageForm=DosageFormComboBox.Text;
                Product.ActiveIngredients.Clear();
                foreach (var item in constituents)
                {
                    Product.ActiveIngredients.Add(item);
                }
                Product.Classes.Clear();
                foreach (var item in classes)
                {
                    Product.Classes.Add(item);
                }
                try
                {
                var response = await new DrugProductSqlRepository().UpdateAsync(Product);
                if (response.Status) MessageBox.Show(response.Response, "Galrirex Says: ");
                else MessageBox.Show(response.Response, "Galrirex Says: ");
                }
           
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message+": Failed", "Galrirex Says: ");
                }
            }
        }

        private void BTNClose_Click(object sender, EventArgs e)
        {
            // ParentForm is null when the control is not hosted on a form; in that case nothing
            // happens.
            this.ParentForm?.Close();
        }

        private void BTNAddInventory_Click(object sender, EventArgs e)
        {
            if (Product is not null){
                // The new item takes the current user and location and the "Unshelved" argument.
                // It is only added to the panel here; nothing is saved by this click.
                var t= new NewInventoryItemControl(Product,new(Product,Fensatix.Core.ActivitySession.CurrentSession.HostUser.ID,Fensatix.Core.ActivitySession.CurrentSession.Location,"Unshelved")){
                    Margin= new(){Left=0,Top=10,Right=0,Bottom=10},
                    Width=FLPItems.Width-10
                    };
                FLPItems.Controls.Add(t); 
            }else{MessageBox.Show("Save Current Product First!", "Galrirex Says:");}
        }

        private void CBXGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the product's group in step even when the selection changes from code. Before
            // a product exists, this does nothing.
            if(_product!=null) _product.Group=CBXGroup.Text;
        }

        private void AddConstituentButton_Click(object sender, EventArgs e)
        {
            if(ConstituentsComboBox.SelectedItem!=null)
            {
                // Only Drug instances are accepted. Contains relies on Drug's equality to keep a
                // drug from being listed twice.
                if (ConstituentsComboBox.SelectedItem is Drug drug && !constituents.Contains(drug))
                {
                    constituents.Add(drug);
                }
            }
        }

        private void AddClassButton_Click(object sender, EventArgs e)
        {
            // Blank text is ignored. Free text is accepted as well as known classes, and the
            // duplicate check is an exact, case-sensitive match.
            if (!string.IsNullOrWhiteSpace(ClassesComboBox.Text) && !classes.Contains(ClassesComboBox.Text))
            {
                classes.Add(ClassesComboBox.Text);
            }
        }
    }
}
