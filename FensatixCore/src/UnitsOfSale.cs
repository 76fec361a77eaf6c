/*
 * Units an item can be sold in; Piece is 0, the default.
 */
namespace Fensatix.Core
{
    public enum UnitsOfSale
    {
        Piece, 
        Tablet,
        Capsule,
        Millilitre,
        Gram,
        Dose
    }
}
