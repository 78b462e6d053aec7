/*
 * Pairs two allele assays into one genotyping marker and keeps them in step. Color, assay role and
 * selection set on the marker are pushed to both alleles, and setting the color gives the second
 * allele the complement of the first. The marker listens to each allele's PropertyChanged and
 * reruns Validate, which flags reporter dye conflicts or equal bases. AddDefaultMarker builds a
 * marker together with its two assays and appends the assays to the study. Matching uses the name
 * alone, while Equals also compares color and allele names.
 */
using System;
using System.ComponentModel;
using Eco.Common;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class Marker : NotificationObject, ISelect, INameIndex, IEqual<Marker>
    {
        #region Static Members
        /// <summary>
        /// Names given to the alleles by PerformAlleleMarkerAssociation and AddDefaultMarker; they
        /// are mutable statics, so a change affects every marker named afterwards.
        /// </summary>
        public static string Allele1Name = "Allele 1";
        public static string Allele2Name = "Allele 2";
        #endregion

        #region Private Members

        /// <summary>
        /// Selection and validation state are not serialized; they are runtime-only and are reset
        /// or recomputed after loading.
        /// </summary>
        [NonSerialized]
        private bool _isSelected;

        private string _name;

        private Assay _allele1;
        private Assay _allele2;
        [NonSerialized]
        private string _validationError;

        [NonSerialized]
        private bool _isValid = true;

        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public int Index { get; set; }

        /// <summary>
        /// Reads the first allele's color. Setting a color c stores c on Allele1 and
        /// HSLColor.Complement(c) on Allele2, and does so only when Allele1's color actually
        /// differs. Both alleles must already be assigned.
        /// </summary>
        public int Color
        {
            get { return Allele1.Color; }
            set
            {
                if (Allele1.Color != value)
                {
                    Allele1.Color = value;
                    Allele2.Color = HSLColor.Complement(value);
                    RaisePropertyChanged(() => Color);
                }
            }
        }

        /// <summary>
        /// Writes both alleles and raises the change even when the value is unchanged; the getter
        /// reports only Allele1's role.
        /// </summary>
        public AssayRole AssayRole
        {
            get { return Allele1.AssayRole;}
            set 
            {
               Allele1.AssayRole = Allele2.AssayRole = value;  
               RaisePropertyChanged(()=> AssayRole);
            }
        }

        /// <summary>
        /// Moves the validation handler from the old assay to the new one, so only the current
        /// alleles trigger Validate. The new value must be non-null, since it is subscribed at
        /// once.
        /// </summary>
        public Assay Allele1
        {
            get { return _allele1; }
            set
            {
                if (_allele1 != value)
                {
                    if (_allele1 != null)
                    {
                        _allele1.PropertyChanged -= AllelePropertyChanged;
                    }
                    _allele1 = value;
                    _allele1.PropertyChanged += AllelePropertyChanged;
                    RaisePropertyChanged(() => Allele1);
                }
            }
        }

        /// <summary>
        /// Any property change on either allele reruns validation, not just changes to reporter or
        /// base.
        /// </summary>
        private void AllelePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Validate();
        }

        public Assay Allele2
        {
            get { return _allele2; }
            set
            {
                if (_allele2 != value)
                {
                    if (_allele2 != null)
                    {
                        _allele2.PropertyChanged -= AllelePropertyChanged;
                    }
                    _allele2 = value;
                    _allele2.PropertyChanged += AllelePropertyChanged;
                    RaisePropertyChanged(() => Allele2);
                }
            }
        }

        /// <summary>
        /// Sets the same back-links and names that AddDefaultMarker gives its assays, for alleles
        /// that were assigned some other way.
        /// </summary>
        public void PerformAlleleMarkerAssociation()
        {
            Allele1.Marker = this;
            Allele1.Name = Allele1Name;
            Allele2.Marker = this;
            Allele2.Name = Allele2Name;
        }

        /// <summary>
        /// Propagates selection to both alleles, so both must be assigned; SelectInSilentMode
        /// changes only the marker's own flag.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    Allele1.IsSelected = value;
                    Allele2.IsSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        public string ValidationError
        {
            get { return _validationError; }
            set
            {
                _validationError = value;
                RaisePropertyChanged(() => ValidationError);
            }
        }

        /// <summary>
        /// Checks the dye conflict first and the bases second; the first failure sets IsValid to
        /// false with its message and stops. If either allele is missing, the marker counts as
        /// valid with an empty error. For example, two alleles that pass the dye check but both
        /// have base A fail with the bases message.
        /// </summary>
        public void Validate()
        {
            bool isValid = true;
            if (Allele1 != null && Allele2 != null)
            {
                isValid = !Allele1.HasDyeConflict(Allele2);
                if (!isValid)
                {
                    IsValid = false;
                    ValidationError = "Invalid Reporter Combination";
                    return;
                }
                else
                {
                    isValid = Allele1.Base != Allele2.Base;
                    if (!isValid)
                    {
                        IsValid = false;
                        ValidationError = "Allele 1 and Allele 2 bases should be different";
                        return;
                    }
                }

            }
            IsValid = isValid;
            ValidationError = "";
        }
        #endregion

        #region Constructors

        public Marker() { }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the flag without raising PropertyChanged and without touching the alleles, so bound
        /// views and allele selection are left as they were.
        /// </summary>
        public void SelectInSilentMode(bool value)
        {
            _isSelected = value;
        }

        /// <summary>
        /// Creates Allele 1 with base A and FAM, and Allele 2 with base G and VIC in the
        /// complementary color, both appended to study.Assays. The index comes from
        /// study.Markers.Count: two existing markers give Index 2 and the name "Assay 3". The
        /// marker is returned but not added to study.Markers here.
        /// </summary>
        public static Marker AddDefaultMarker(Study study, int color)
        {
            Assay assay1 = AddNewAssay(study, AlleleBase.A, enumReporter.FAM, color, Allele1Name);
            Assay assay2 = AddNewAssay(study, AlleleBase.G, enumReporter.VIC, HSLColor.Complement(color), Allele2Name);
            int newIndex = study.Markers.Count;
            // Allele1 and Allele2 must come before Color in this initializer, because the Color
            // setter dereferences both alleles.
            var newMarker = new Marker
                {
                    Index = newIndex,
                    Name = String.Format("Assay {0}", newIndex + 1),
                    Allele1 = assay1,
                    Allele2 = assay2,
                    Color = color
                };
            
            // The back-links can only be set once the marker exists.
            assay1.Marker = assay2.Marker = newMarker;
            return newMarker;
        }

        /// <summary>
        /// Index is the assay count before adding, so a marker's two assays get consecutive
        /// indices, for example 4 and 5 when the study held 4 assays.
        /// </summary>
        private static Assay AddNewAssay(Study study, AlleleBase alleleBase, enumReporter reporter, int color, string assayName)
        {
            Assay assay = new Assay
                              {
                                  Index = study.Assays.Count,
                                  Name = assayName,
                                  Color = color,
                                  Reporter = reporter,
                                  Quencher = enumQuencher.None,
                                  Base = alleleBase
                              };

            study.Assays.Add(assay);
            return assay;
        }

        public override string ToString()
        {
            var info = new System.Text.StringBuilder();
            info.AppendFormat("MarkerName={0}, ", Name);
            info.AppendFormat("Color={0}, ", Color);
            info.AppendFormat("Allele1={0}, ", (Allele1 == null) ? String.Empty : Allele1.Name);
            info.AppendFormat("Allele2={0}", (Allele2 == null) ? String.Empty : Allele2.Name);
            return info.ToString();
        }

        /// <summary>
        /// Matches by name only, unlike Equals, which also compares color and allele names.
        /// </summary>
        public bool IsIdMatch(Marker obj)
        {
            if (obj == null)
                return false;
            return this.Name == obj.Name;
        }

        public bool Equals(Marker obj)
        {
            if (obj == null)
                return false;
            return this.Name == obj.Name &&
                this.Color == obj.Color &&
                IsMatchingAllele(this.Allele1, obj.Allele1) &&
                IsMatchingAllele(this.Allele2, obj.Allele2);
        }

        /// <summary>
        /// Two missing alleles match and one missing does not; otherwise only the names are
        /// compared.
        /// </summary>
        private bool IsMatchingAllele(Assay allele, Assay assay)
        {
            if (allele == null && assay == null)
                return true;
            if (allele == null || assay == null)
                return false;
            return allele.Name == assay.Name;
        }

        #endregion
    }
}
