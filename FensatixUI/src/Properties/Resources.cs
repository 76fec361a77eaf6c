// The images here are blank placeholders: each property returns a new, fully transparent 16x16
// bitmap drawn in code, so the project carries no binary image files. The names are the ones the
// designers use (NewDrugProductControl.Designer.cs, TransactionsPage.Designer.cs).

namespace FensatixUI.Properties;

internal static class Resources
{
    internal static Bitmap Add_16x => Blank();

    internal static Bitmap Print_16x => Blank();

    internal static Bitmap Export_16x => Blank();

    internal static Bitmap GoToLast_16x => Blank();

    internal static Bitmap Next_16x => Blank();

    internal static Bitmap Previous_16x => Blank();

    internal static Bitmap GoToFirst_16x => Blank();

    /// <summary>
    /// A new bitmap on every call, as a generated resource class gives, so a control that disposes
    /// its image leaves the others theirs.
    /// </summary>
    private static Bitmap Blank() => new(16, 16);
}
