/*
 * A marketed drug product: its active ingredient drugs, classes, whether it is branded, its
 * manufacturer, MAHolder, country of manufacture and dosage form.
 */
using System.Collections.Generic;

namespace Fensatix.Core
{
    public interface IDrugProduct : INamedBusinessObject
    {
        IList<IDrug> ActiveIngredients { get; set; }
        
        IList<string> Classes { get; set; }
        
        bool IsBranded { get; set; }
        
        string Manufacturer { get; set; }
        
        string MAHolder { get; set; }
        
        string CountryManufactured { get; set; }
        
        string DosageForm { get; set; }
    }
}
