/*
 * Describes a quantity a product is sold in, counted in atomic units of a UnitsOfSale kind such as
 * tablets or millilitres, optionally built on another UnitOfSale as its composite. FullName and
 * ToString derive readable labels from the atomic count, the custom name and the composite, and
 * NumberOfCompositeUnits divides the atomic count by the composite's. Parse turns text like "10
 * tabs" into a unit. Units compare and hash by ID alone, and a static list backs the Default
 * lookup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Fensatix.Core
{
    public class UnitOfSale
    {
        /// <summary>
        /// Shared by all instances; nothing in this class adds to it, and Default searches it.
        /// </summary>
        private static readonly BindingList<UnitOfSale> all = new BindingList<UnitOfSale>();
        private readonly int compositeUnitID;
        private string connectionString;

        public int ID { get; set; }
        public string FullName
        {
            get
            {
                // Example: a unit of 100 tablets named Box over a composite of 10 tablets gives
                // "Box Of 10 10 Tablets", or "10x10 Tablets" without a name, because the
                // composite's own FullName is nested inside.
                if (CompositeUnit != null)
                {
                    if (!string.IsNullOrWhiteSpace(CustomName))
                    {
                        return CustomName + " Of " + NumberOfCompositeUnits.ToString() + " " + CompositeUnit.FullName;
                    }
                    else
                    {
                        return NumberOfCompositeUnits.ToString() + "x" + CompositeUnit.FullName;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(CustomName))
                    {
                        // AtomicUnit.ToString gives the enum member name, so a 20-tablet unit
                        // reads "20 Tablets".
                        return CustomName + " Of " + NumberOfAtomicUnits.ToString() + " " + AtomicUnit.ToString() + "s";
                    }
                    return NumberOfAtomicUnits.ToString() + " " + AtomicUnit.ToString() + "s";
                }
            }
        }
        public string CustomName { get; set; }
        public decimal NumberOfAtomicUnits { get; set; }
        public decimal NumberOfCompositeUnits
        {
            get
            {
                if (CompositeUnit != null)
                {
                    // Example: 30 atomic units over a 10-unit composite gives 3; a composite with
                    // zero atomic units throws DivideByZeroException.
                    return this.NumberOfAtomicUnits / CompositeUnit.NumberOfAtomicUnits;
                }
                return decimal.Zero;
            }
        }
        public UnitOfSale CompositeUnit { get; set; }
        public UnitsOfSale AtomicUnit { get; set; }

        public static BindingList<UnitOfSale> All
        {
            get { return all; }
        }
        public static UnitOfSale Default
        {
            // Returns the first listed unit whose custom name is exactly "Piece"; First throws
            // InvalidOperationException when no such unit is in the list.
            get { return all.Where(x => x.CustomName == "Piece").First(); }
        }

        /// <summary>
        /// Takes the atomic count and kind directly; with no composite, NumberOfCompositeUnits
        /// reads as zero.
        /// </summary>
        public UnitOfSale(decimal figure, UnitsOfSale atomicUnit
            , string customName = "", UnitOfSale compositeUnit = null
            , int _compositeUnitID = 0)
        {
            NumberOfAtomicUnits = figure;
            AtomicUnit = atomicUnit;
            CustomName = customName;
            CompositeUnit = compositeUnit;
            compositeUnitID = _compositeUnitID;
        }

        public UnitOfSale(UnitOfSale compositeUnit, decimal quantityOfCompositeUnit, string customName = "")
        {
            // Derives the atomic count from the composite, e.g. 3 strips of 10 tablets gives 30
            // tablets of the same kind.
            NumberOfAtomicUnits = quantityOfCompositeUnit * compositeUnit.NumberOfAtomicUnits;
            AtomicUnit = compositeUnit.AtomicUnit;
            CustomName = customName;
            CompositeUnit = compositeUnit;

            SaveAsync();
        }

        /// <summary>
        /// Creates a standalone unit of the same atomic kind with the given count and name and no
        /// composite, and awaits SaveAsync before returning it.
        /// </summary>
        public static async Task<UnitOfSale> ToNewUnit(UnitOfSale unitToConvert, decimal equivalentAtomicUnits, string newUnitName)
        {
            UnitOfSale newUnit = new UnitOfSale(equivalentAtomicUnits, unitToConvert.AtomicUnit, newUnitName);

            await newUnit.SaveAsync();

            return newUnit;
        }

        private async Task<bool> SaveAsync()
        {
            return true;
        }

        public override string ToString()
        {
            // Precedence: custom name first, then the count with the composite's custom name (e.g.
            // "3 Strip"), then the count with a short suffix, e.g. 20 tablets gives "20tab".
            if (!string.IsNullOrWhiteSpace(CustomName))
            {
                return CustomName;
            }
            if (CompositeUnit != null && !string.IsNullOrWhiteSpace(CompositeUnit.CustomName))
            {
                return NumberOfCompositeUnits.ToString() + " " + CompositeUnit.CustomName;
            }

            switch (AtomicUnit)
            {
                case UnitsOfSale.Piece:
                    return NumberOfAtomicUnits.ToString() + "piece";
                case UnitsOfSale.Tablet:
                    return NumberOfAtomicUnits.ToString() + "tab";
                case UnitsOfSale.Capsule:
                    return NumberOfAtomicUnits.ToString() + "cap";
                case UnitsOfSale.Millilitre:
                    return NumberOfAtomicUnits.ToString() + "ml";
                case UnitsOfSale.Gram:
                    return NumberOfAtomicUnits.ToString() + "g";
                case UnitsOfSale.Dose:
                    return NumberOfAtomicUnits.ToString() + "dose";
                // Any kind not listed falls back to the piece suffix.
                default:
                    return NumberOfAtomicUnits.ToString() + "piece";
            }
        }

        public static UnitOfSale Parse(string unitOfSale)
        {
            //separator..
            char separator = default(char);
            // The scan stops at the first non-digit: a space ends the number there, a non-digit at
            // the very start means a count of one, and a letter after digits splits the number
            // from the unit name.
            decimal numberOfAtomicUnits = default(decimal);
            string[] words = default(string[]);
            string answer = null;

            char[] chars = unitOfSale.ToCharArray();
            for (int i = 0, count = chars.Length; i < count; i++)
            {
                if (!char.IsNumber(chars[i]))
                {
                    if (chars[i] == ' ')
                    {
                        // Example: "10 tabs" stops at the space; splitting on the digit before it,
                        // '0', leaves " tabs", which trims to "tabs".
                        separator = chars[i - 1];
                        numberOfAtomicUnits = Convert.ToDecimal(unitOfSale.Substring(0, i));
                        words = unitOfSale.Split(separator);
                        answer = words.ElementAt(words.Length - 1).ToLower().Trim();

                        break;
                    }
                    else if (string.IsNullOrEmpty(unitOfSale.Substring(0, i)))
                    {
                        // Example: "tab" has no leading digits, so the count is 1 and the whole
                        // lowered text is the unit name.
                        numberOfAtomicUnits = decimal.One;
                        answer = unitOfSale.ToLower();
                        break;
                    }
                    else
                    {
                        separator = chars[i - 1];
                    }
                    // Example: "10ml" stops at 'm', reads 10, and splitting on '0' leaves "ml".
                    numberOfAtomicUnits = Convert.ToDecimal(unitOfSale.Substring(0, i));
                    words = unitOfSale.Split(separator);
                    answer = words.ElementAt(words.Length - 1).ToLower();
                    break;
                }
            }

            // Text with no non-digit leaves answer null, which takes the default case: a Piece
            // unit with zero count. Unrecognised names also become pieces and keep the parsed
            // count.
            switch (answer)
            {
                case "tab": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Tablet);
                case "tablet": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Tablet);
                case "tabs": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Tablet);
                case "tablets": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Tablet);
                case "cap": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Capsule);
                case "capsule": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Capsule);
                case "caps": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Capsule);
                case "capsules": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Capsule);
                case "piece": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Piece);
                case "pc": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Piece);
                case "pieces": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Piece);
                case "pcs": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Piece);
                case "millilitre": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Millilitre);
                case "milliliter": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Millilitre);
                case "ml": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Millilitre);
                case "mls": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Millilitre);
                case "millilitres": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Millilitre);
                case "milliliters": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Millilitre);
                case "g": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Gram);
                case "gram": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Gram);
                case "gm": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Gram);
                case "grams": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Gram);
                case "gms": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Gram);
                case "dose": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Dose);
                case "doses": return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Dose);
                default: return new UnitOfSale(numberOfAtomicUnits, UnitsOfSale.Piece);
            }
        }

        /// <summary>
        /// Identity is the ID alone, so two units both left at ID 0 compare equal whatever their
        /// counts or names.
        /// </summary>
        public bool Equals(UnitOfSale other)
        {
            if(other == null)
            {
                return false;
            }
            return this.ID == other.ID;
        }
        public override bool Equals(object obj)
        {
            UnitOfSale i = obj as UnitOfSale;
            if(i == null)
            {
                return false;
            }
            return this.ID == i.ID;
        }
        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        /// <summary>
        /// Object.Equals returns true for two nulls and false when only one side is null, then
        /// defers to the overridden Equals.
        /// </summary>
        public static bool operator ==(UnitOfSale left, UnitOfSale right) => Object.Equals(left, right);
        public static bool operator !=(UnitOfSale left, UnitOfSale right) => !Object.Equals(left, right);
        public static async Task RefreshUnitsAsync(string connection)
        {
           
        }
        public UnitOfSale ShallowCopy()
        {
            return (UnitOfSale)this.MemberwiseClone();  // Shallow copy
        }

        public UnitOfSale DeepCopy()
        {
            // begin from shallow copy
            UnitOfSale newer = (UnitOfSale)this.MemberwiseClone();

            // Copies one level deeper than ShallowCopy: the composite is cloned, but the
            // composite's own composite is still shared.
            newer.CompositeUnit = this.CompositeUnit?.ShallowCopy();
            return newer;
        }
    }
}
