using System.Collections.Generic;

namespace Fensatix.Core;

/// <summary>
/// An active ingredient, such as paracetamol, with what it treats and its maximum daily dose.
/// </summary>
public class Drug : NamedBusinessObject, IDrug
{
    private IDrugDose maximumDailyDose;

    public Drug(string name, IDrugDose? maxDailyDose = null)
    {
        this.name = name;
        maximumDailyDose = maxDailyDose;
    }

    public List<IIndication> Indications { get; set; } = new();
    public List<string> SideEffects { get; set; } = new();
    public List<string> Contraindications { get; set; } = new();
    public List<string> BelongsToClass { get; set; } = new();
    public IDrugDose MaximumDailyDose { get => maximumDailyDose; set => SetProperty(value, ref maximumDailyDose); }
}
