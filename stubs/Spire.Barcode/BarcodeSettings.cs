// Stand-in for Spire.Barcode, which NuGet does not serve: only the members Fensatix's print
// helpers use. BarCodeGenerator draws the bars through ZXing.Net.
namespace Spire.Barcode;

public enum BarCodeType
{
    Code128
}

/// <summary>
/// CodeSetB keeps the whole barcode in code set B (printable ASCII). SmartTableA leaves the
/// choice of code sets to the encoder.
/// </summary>
public enum Code128SetMode
{
    CodeSetB,
    SmartTableA
}

public class BarcodeSettings
{
    public BarCodeType Type { get; set; } = BarCodeType.Code128;
    public string Data { get; set; } = "";
    public Code128SetMode Code128SetMode { get; set; } = Code128SetMode.SmartTableA;
}
