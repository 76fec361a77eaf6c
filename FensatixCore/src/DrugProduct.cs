/*
 * A Product with medicine details added. The constructor only forwards the name, creator, group
 * and opening balance to Product, and the drug fields start empty or unset.
 */
using System.Collections.Generic;

namespace Fensatix.Core;

/// <summary>
/// A product that is a medicine: its active ingredients, classes and maker.
/// </summary>
public class DrugProduct : Product, IDrugProduct
{
    /// <summary>
    /// Both lists start out empty so callers can add ingredients or classes at once; the setters
    /// replace the whole list instead.
    /// </summary>
    private IList<IDrug> activeIngredients = new List<IDrug>();
    private IList<string> classes = new List<string>();
    private bool isBranded;
    private string manufacturer;
    private string maHolder;
    private string countryManufactured;
    private string dosageForm;

    public DrugProduct(string productName, int createdBy, string group, int openingBal = 0) : base(productName, createdBy, group, openingBal)
    {
    }

    public IList<IDrug> ActiveIngredients { get => activeIngredients; set => SetProperty(value, ref activeIngredients); }
    public IList<string> Classes { get => classes; set => SetProperty(value, ref classes); }
    /// <summary>
    /// IsBranded stays false until it is set.
    /// </summary>
    public bool IsBranded { get => isBranded; set => SetProperty(value, ref isBranded); }
    public string Manufacturer { get => manufacturer; set => SetProperty(value, ref manufacturer); }
    public string MAHolder { get => maHolder; set => SetProperty(value, ref maHolder); }
    public string CountryManufactured { get => countryManufactured; set => SetProperty(value, ref countryManufactured); }
    public string DosageForm { get => dosageForm; set => SetProperty(value, ref dosageForm); }
}
