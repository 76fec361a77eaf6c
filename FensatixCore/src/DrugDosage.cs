using System.Globalization;

namespace Fensatix.Core;

/// <summary>
/// An amount with its unit, written "500 mg".
/// </summary>
public class DrugDosage : IDrugDose
{
    public DrugDosage(decimal amount, string unit)
    {
        Amount = amount;
        Unit = unit;
    }

    public decimal Amount { get; set; }
    public string Unit { get; set; }

    /// <summary>
    /// Reads the number at the start and takes the rest as the unit: "500mg" and "500 mg" both
    /// give 500 and "mg".
    /// </summary>
    public static IDrugDose FromString(string text)
    {
        text = text.Trim();
        int i = 0;
        while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
            i++;
        return new DrugDosage(decimal.Parse(text.Substring(0, i), CultureInfo.InvariantCulture), text.Substring(i).Trim());
    }

    public override string ToString()
    {
        return $"{Amount.ToString(CultureInfo.InvariantCulture)} {Unit}";
    }
}
