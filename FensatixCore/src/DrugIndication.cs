namespace Fensatix.Core;

/// <summary>
/// A condition a drug is given for.
/// </summary>
public class DrugIndication : IIndication
{
    public DrugIndication(string condition)
    {
        Condition = condition;
    }

    public string Condition { get; set; }
    public IDrugDose Dosage { get; set; }
    public Age Age { get; set; }

    public override string ToString()
    {
        return Condition;
    }
}
