/*
 * Holds the four temperature bounds of the pre-melt and post-melt regions for HRM analysis, each
 * rounded to one decimal and announced through a change notification. Validation runs per property
 * through the IDataErrorInfo indexer. It checks the bounds against each other and against the
 * shared derivative melt range on HrmExperiment, and Validate gathers all four checks into one
 * message. Equality compares only the four temperatures.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using Eco.Model.AnalysisSettings;

namespace Eco.Model.AnalysisSettings
{
    [Serializable]
    public class HrmSetting : NotificationObject, IDataErrorInfo
    {
        #region private variable

        private double _preMeltStart;
        private double _preMeltEnd;
        private double _postMeltStart;
        private double _postMeltEnd;

        #endregion

        public HrmSetting()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="hrmSetting">The source HRM setting</param>
        public HrmSetting(HrmSetting hrmSetting)
        {
            // Copies go through the setters, so the values are re-rounded and change notifications
            // are raised during construction.
            PreMeltStart = hrmSetting.PreMeltStart;
            PreMeltEnd = hrmSetting.PreMeltEnd;
            PostMeltStart = hrmSetting.PostMeltStart;
            PostMeltEnd = hrmSetting.PostMeltEnd;
            IsCustomized = hrmSetting.IsCustomized;
        }

        // Temperature for pre melt start
        public double PreMeltStart
        {
            get { return _preMeltStart; }

            set
            {
                // PCRD 3875: Reduce the 0.xx to 0.x 
                _preMeltStart = Math.Round(value, 1);
                RaisePropertyChanged(() => PreMeltStart);
            }
        }

        // Temperature for pre melt end
        public double PreMeltEnd
        {
            get { return _preMeltEnd; }

            set
            {
                // PCRD 3875: Reduce the 0.xx to 0.x 
                _preMeltEnd = Math.Round(value, 1);
                RaisePropertyChanged(() => PreMeltEnd);
            }
        }

        // Temperature for post melt start
        public double PostMeltStart
        {
            get { return _postMeltStart; }

            set
            {
                // PCRD 3875: Reduce the 0.xx to 0.x 
                _postMeltStart = Math.Round(value, 1);
                RaisePropertyChanged(() => PostMeltStart);
            }
        }

        // Temperature for post melt end
        public double PostMeltEnd
        {
            get { return _postMeltEnd; }

            set
            {
                // PCRD 3875: Reduce the 0.xx to 0.x
                _postMeltEnd = Math.Round(value, 1);
                RaisePropertyChanged(() => PostMeltEnd);
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public string Validate()
        {
            // Appending a null result adds nothing, so a fully valid setting ends up as an empty
            // string after trimming.
            var messages = new StringBuilder();
            messages.Append(this["PreMeltStart"]);
            messages.Append(this["PreMeltEnd"]);
            messages.Append(this["PostMeltStart"]);
            messages.Append(this["PostMeltEnd"]);
            return messages.ToString().Trim(new[] { '\n', ' ' });
        }

        /// <summary>
        /// Validate the specified column name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public string this[string columnName]
        {
            // Each column has its own checks, which together require DerivativeMeltStart ≤
            // PreMeltStart < PreMeltEnd ≤ PostMeltStart < PostMeltEnd ≤ DerivativeMeltEnd. For
            // example, with a range of 60 to 95, a pre-melt region of 70 to 72 and a post-melt
            // region of 85 to 90 pass every check. A cross-field rule is reported only under the
            // column named here, and an unknown name returns null.
            get
            {
                var message = new StringBuilder();
                if ("PreMeltStart" == columnName)
                {
                    if (PreMeltStart < HrmExperiment.DerivativeMeltStart)
                    {
                        message.AppendLine(string.Format("PreMelt Start must be greater than or equal to the minimum thermal profile value of {0}.", HrmExperiment.DerivativeMeltStart));
                    }
                    if (PreMeltStart >= PreMeltEnd)
                    {
                        message.AppendLine("PreMelt Start must be less than PreMelt End.");
                    }
                }
                if ("PreMeltEnd" == columnName)
                {
                    if (PreMeltEnd > PostMeltStart)
                    {
                        message.AppendLine("PreMelt End must be less than or equal to PostMelt Start.");
                    }
                }
                if ("PostMeltStart" == columnName)
                {
                    if (PostMeltStart >= PostMeltEnd)
                    {
                        message.AppendLine("PostMelt Start must be less than PostMelt End.");
                    }
                }
                if ("PostMeltEnd" == columnName)
                {
                    if (PostMeltEnd > HrmExperiment.DerivativeMeltEnd)
                    {
                        message.AppendLine(string.Format("PostMelt End must be less than or equal to the maximum thermal profile value of {0}.", HrmExperiment.DerivativeMeltEnd));
                    }
                }

                // Null, not an empty string, means this column has no error.
                return message.Length == 0 ? null : message.ToString();
            }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        public string Error
        {
            // No object-level error is reported; all errors come from the per-column indexer.
            get { return string.Empty; }
        }

        #endregion

        /// <summary>
        /// False only when all four temperatures are exactly zero, which is the state the
        /// parameterless constructor leaves.
        /// </summary>
        public bool IsDefined
        {
            get
            {
                return !(PreMeltStart.Equals(0) && PreMeltEnd.Equals(0) && PostMeltStart.Equals(0) &&
                         PostMeltEnd.Equals(0));
            }
        }

        /// <summary>
        /// Copied by the copy constructor but ignored by Equals.
        /// </summary>
        public bool IsCustomized { get; set; }

        public override bool Equals(object obj)
        {
            var setting = obj as HrmSetting;
            if (setting == null)
            {
                return false;
            }

            return PreMeltStart.Equals(setting.PreMeltStart) && PreMeltEnd.Equals(setting.PreMeltEnd) &&
                   PostMeltStart.Equals(setting.PostMeltStart) && PostMeltEnd.Equals(setting.PostMeltEnd);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
