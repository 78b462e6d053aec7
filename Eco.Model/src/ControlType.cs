/*
 * Defines genotype control roles: three built-in ones with fixed colors, user-defined ones, and a
 * shared clear-call role. Short names are generated from the full name and made unique against
 * existing abbreviations. Name comparisons ignore case, and CompareNoColor, GetHashCode and
 * MergeNoColor leave color out, so roles that differ only in color count as the same.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Eco.Common;

namespace Eco.Model
{
    [Serializable]
    public class ControlType : AssayRole, IEquatable<ControlType>, IEqual<ControlType>
    {
        public const string WildType = "Wild Type";
        /// <summary>
        /// Colors are stored as ARGB integers produced by ToArgb.
        /// </summary>
        public static readonly ControlType WildTypeRole = new ControlType(WildType, "WT", System.Drawing.Color.Red.ToArgb());
        public const string Heterozygous = "Heterozygous";
        public static readonly ControlType HeterozygousRole = new ControlType(Heterozygous, "He", System.Drawing.Color.Lime.ToArgb());
        public const string Mutant = "Mutant";
        public static readonly ControlType MutantRole = new ControlType(Mutant, "Mu", System.Drawing.Color.FromArgb(255, 255, 204, 0).ToArgb());
        public static int MaxControlType = 9;
        public const string ClearCall = "Clear Call Selected Wells";
        public static string ClearTypeName = "Clear Call Selected Wells";
        private int _color;
        private static ControlType _clearType;

        public ControlType()
        {
        }

        public override string CombinedName
        {
            // Name followed by the short name in parentheses, such as Wild Type (WT).
            get { return String.Format("{0} ({1})", Name, ShortName); }
        }

        public ControlType(string name, string shortName, int color)
            : base(name, shortName)
        {
            this.Color = color;
        }

        public int Color
        {
            get
            {
                return _color;
            }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    RaisePropertyChanged(() => this.Color);
                }
            }
        }

        /// <summary>
        /// Two or more words give the first letters of the first two words, so Wild Type gives WT.
        /// A single word gives its first two characters, or one character if that is all it has.
        /// Blank input gives an empty string. The array and its items must be non-null.
        /// </summary>
        public static string GenerateUniqueShortName(string fullName, string[] existingAbbreviations)
        {
            var parts = fullName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return string.Empty;
            }

            string abbrev;
            if (parts.Length > 1)
            {
                abbrev = parts[0].Substring(0, 1) + parts[1].Substring(0, 1);
            }
            else
            {
                var abbrevLength = parts[0].Length >= 2 ? 2 : 1;
                abbrev = parts[0].Substring(0, abbrevLength);
            }

            return Uniquify(abbrev, existingAbbreviations);
        }

        /// <summary>
        /// When the abbreviation collides case-insensitively, its second character is replaced by
        /// the first of 1 to 9 then a to z that no existing abbreviation uses as its second
        /// character. With "He" and "Mu" present, a new "He" becomes "H1". A one-character
        /// collision has the candidate appended instead, and if every candidate is taken the collision is
        /// returned unchanged.
        /// </summary>
        private static string Uniquify(string starting, string[] existingAbbreviations)
        {
            if (String.IsNullOrEmpty(starting)) return string.Empty;

            var startAbbrev = starting.ToLower();
            if (existingAbbreviations.Any(existing => existing.ToLower() == startAbbrev))
            {
                var existingDigits = new StringBuilder();
                foreach(var existing in existingAbbreviations)
                {
                    // Only abbreviations of two or more characters take part, through their
                    // lowercased second character.
                    if (existing.Length > 1)
                    {
                        existingDigits.Append(existing.ToLower()[1]); 
                    }
                }

                var digitString = existingDigits.ToString();
                foreach (var digit in "123456789abcdefghijklmnopqrstuvwxyz")
                {
                    if (!digitString.Contains(digit))
                    {
                        starting = starting.Length > 1 ? starting.Replace(starting[1], digit) : starting + digit;
                        break;
                    }
                }     
            }

            return starting;
        }

        public bool IsIdMatch(ControlType obj)
        {
            if (obj == null)
            {
                return false;
            }

            return this.Name == obj.Name;
        }

        /// <summary>
        /// Compares both names case-insensitively and ignores Color, so Wild Type/WT matches WILD
        /// TYPE/wt.
        /// </summary>
        public bool CompareNoColor(ControlType other)
        {
            if (ReferenceEquals(other, null)) 
            {
                return false;
            }

            if (ReferenceEquals(this, other)) 
            {
                return true;
            }

            return this.Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase)
                && this.ShortName.Equals(other.ShortName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds Color to CompareNoColor. A null other returns false there before Color is read.
        /// </summary>
        public bool Equals(ControlType other)
        {
            return CompareNoColor(other) && this.Color == other.Color;
        }

        /// <summary>
        /// Lowercases both names and omits Color, matching the case-insensitive, color-blind
        /// comparison so that equal roles share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int nameHash = this.Name == null ? 0 : this.Name.ToLower().GetHashCode();
            int shortNameHash = this.ShortName == null ? 0 : this.ShortName.ToLower().GetHashCode();
            return (nameHash ^ shortNameHash);
        }

        /// <summary>
        /// Keeps every item of merge1 in order and appends each merge2 item with no color-blind
        /// match in merge1; on a match, the merge1 item and its color remain. Items are checked
        /// against merge1 only, not against ones already appended.
        /// </summary>
        public static ObservableCollection<ControlType> MergeNoColor(ObservableCollection<ControlType> merge1,
           System.Collections.Generic.IEnumerable<ControlType> merge2)
        {
            var mergedList = new ObservableCollection<ControlType>(merge1);
            foreach (var ctype2 in merge2)
            {
                if (!merge1.Any(ctype1 => ctype1.CompareNoColor(ctype2)))
                {
                    mergedList.Add(ctype2);
                }
            }

            return mergedList;
        }

        /// <summary>
        /// Created on first read and reused afterwards. Its name is taken from ClearTypeName at
        /// that moment, so later changes to ClearTypeName do not rename it.
        /// </summary>
        public static ControlType ClearType
        {
            get
            {
                if (Object.ReferenceEquals(_clearType, null))
                {
                    _clearType = new ControlType();
                    _clearType.Name = ControlType.ClearTypeName;
                }
                return _clearType;
            }
        }
    }
}
