/*
 * Holds shared, named sample-role instances and resolves them from strings or from enumAssayRole
 * values. Name lookups search the static AssayRoles list ignoring case, and MergeControlTypes
 * replaces that list with the five basic roles followed by the given control types. Setting Name
 * or ShortName notifies listeners for that property and for CombinedName. The Is* checks compare
 * Name exactly with the private constants.
 */
using System.Collections.Generic;
using System.Linq;
using Eco.Model;
using Lorroza.Enumerations;

namespace Eco.Model
{
    using System;
    using System.Linq.Expressions;
    using System.Xml.Serialization;

    /// <summary>
    /// Assay role.
    /// </summary>
    [Serializable]
    public class AssayRole : NotificationObject
    {
        public AssayRole()
        {            
        }

        private const string Unknown = "Unknown";
        private const string Standard = "Standard";
        private const string Negative = "Negative";
        private const string Positive = "Positive";
        private const string NTC = "NTC";

        /// <summary>
        /// No basic role is created with this name, and GetAssayRole maps enumAssayRole.Mixed to
        /// null rather than to an instance.
        /// </summary>
        public const string MIXED = "Mixed";

        /// <summary>
        /// Static initializers run in textual order, so these instances exist before the AssayRoles
        /// list below is built; placing the list above them would fill it with nulls.
        /// </summary>
        public static readonly AssayRole UnknownRole = new AssayRole(Unknown, "U");
        public static readonly AssayRole StandardRole = new AssayRole(Standard, "S");
        public static readonly AssayRole NegativeRole = new AssayRole(Negative, "-");
        public static readonly AssayRole PositiveRole = new AssayRole(Positive, "+");
        public static readonly AssayRole NTCRole = new AssayRole(NTC, "N");

        /// <summary>
        /// FirstOrDefault returns the first role whose name matches, so a basic role here wins over
        /// a later control type with the same name.
        /// </summary>
        private static List<AssayRole> AssayRoles = new List<AssayRole>
                                                        {
                                                            UnknownRole,
                                                            StandardRole,
                                                            NegativeRole,
                                                            PositiveRole,
                                                            NTCRole,
                                                            ControlType.WildTypeRole,
                                                            ControlType.HeterozygousRole,
                                                            ControlType.MutantRole
                                                        };

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // CombinedName is announced too, so bindings to an overriding CombinedName refresh
                // when Name changes.
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => CombinedName);
            }
        }

        private string _shortName;

        public string ShortName
        {
            get { return _shortName; }
            set
            {
                _shortName = value;
                RaisePropertyChanged(() => ShortName);
                RaisePropertyChanged(() => CombinedName);
            }
        }

        public AssayRole(string name, string shortName)
        {
            Name = name;
            ShortName = shortName;
        }

        public virtual string CombinedName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Get AssayRole object by string.
        /// </summary>
        /// <param name="assayRoleName">assayRoleName</param>
        /// <returns>AssayRole object</returns>
        public static AssayRole GetAssayRoleByNameDefault(string assayRoleName)
        {
            // "positive" yields PositiveRole, while an unmatched or null name yields UnknownRole
            // instead of null.
            var result = GetAssayRoleByName(assayRoleName);
            if (result == null)
            {
                return UnknownRole;
            }

            return result;
        }

        public static void MergeControlTypes(IEnumerable<ControlType> controlTypes)
        {
            // Rebuilds rather than appends, so repeated calls do not pile up control types, and
            // the three ControlType roles from the initial list drop out unless passed in again. A
            // null argument throws only after the list has already been reset to the five basic
            // roles.
            AssayRoles = new List<AssayRole>
                             {
                                 AssayRole.UnknownRole,
                                 AssayRole.StandardRole,
                                 AssayRole.NegativeRole,
                                 AssayRole.PositiveRole,
                                 AssayRole.NTCRole
                             };
            foreach (ControlType controlType in controlTypes)
                AssayRoles.Add(controlType);
        }

        /// <summary>
        /// Get AssayRole object by string.
        /// </summary>
        /// <param name="assayRoleName">assayRoleName</param>
        /// <returns>AssayRole object</returns>
        public static AssayRole GetAssayRoleByName(string assayRoleName)
        {
            return AssayRoles.FirstOrDefault(item => item.Name.Equals(assayRoleName, StringComparison.OrdinalIgnoreCase));
        }

        public static enumAssayRole GetEnumAssayRoleByName(string assayRoleName)
        {
            enumAssayRole result;
            // This TryParse overload is case-sensitive, so "ntc" falls back to Unknown although
            // GetAssayRoleByName finds NTCRole; a numeric string parses to that value even if no
            // member has it.
            if (Enum.TryParse(assayRoleName, out result) == false)
            {
                return enumAssayRole.Unknown;
            }

            return result;
        }

        public static AssayRole GetAssayRole(enumAssayRole assayRole)
        {
            switch (assayRole)
            {
                case enumAssayRole.Unknown:
                    return UnknownRole;
                case enumAssayRole.Standard:
                    return StandardRole;
                case enumAssayRole.Negative:
                    return NegativeRole;
                case enumAssayRole.Positive:
                    return PositiveRole;
                case enumAssayRole.NTC:
                    return NTCRole;
                // Callers must handle null for Mixed; values outside the listed members fall back
                // to UnknownRole.
                case enumAssayRole.Mixed:
                    return null;
                default:
                    return UnknownRole;
            }
        }

        public bool IsStandard
        {
            // Case-sensitive: a role named "standard" is found by name lookup but reports false
            // here.
            get { return Name == Standard; }
        }

        public bool IsUnknown
        {
            get { return Name == Unknown; }
        }

        public bool IsNTC
        {
            get { return Name == NTC; }
        }

        public bool IsPositive
        {
            get { return Name == Positive; }
        }

        /// <summary>
        /// An overload, not an override of Equals(object), and GetHashCode is unchanged, so hashing
        /// collections and calls typed as object still compare by reference; here both Name and
        /// ShortName must match.
        /// </summary>
        public bool Equals(AssayRole obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Name == obj.Name && ShortName == obj.ShortName;
        }
    }
}
