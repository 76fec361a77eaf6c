// Stand-in for Spire.Barcode, which NuGet does not serve: draws the Code128 bars through
// ZXing.Net's BarcodeWriter, which renders to a System.Drawing.Bitmap on net4x.
using System.Drawing;
using ZXing;
using ZXing.OneD;

namespace Spire.Barcode;

public class BarCodeGenerator
{
    private readonly BarcodeSettings settings;

    public BarCodeGenerator(BarcodeSettings settings)
    {
        this.settings = settings;
    }

    /// <summary>
    /// Bars only, no text, 600×120 pixels (whole pixels per module, the rest as margin): the
    /// callers draw it 200×40 hundredths of an inch, so it stays sharp at 300 dpi.
    /// </summary>
    public Image GenerateImage()
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.CODE_128,
            Options = new Code128EncodingOptions
            {
                Width = 600,
                Height = 120,
                Margin = 10,
                PureBarcode = true,
                ForceCodeset = settings.Code128SetMode == Code128SetMode.CodeSetB
                    ? Code128EncodingOptions.Codesets.B
                    : Code128EncodingOptions.Codesets.None,
            },
        };
        return writer.Write(settings.Data);
    }
}
