/*
 * Holds a sample's name, colour and reference flag with change notification, and broadcasts
 * selection changes. Setting IsSelected sends a SampleSelection message through the default
 * messenger and raises a change notification, while SelectInSilentMode sets the flag and does
 * neither. Matching by name and full equality are separate checks.
 */
using System;
using System.Text;
using Eco.Common;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Eco.Model
{
    [Serializable]
    public class Sample : NotificationObject, ISelect, IEqual<Sample>
    {
        private const string ELLIPSIS = "...";

        /// <summary>
        /// Not serialized, so a deserialized sample starts unselected.
        /// </summary>
        [NonSerialized]
        private bool _isSelected;

        #region ISelect Members
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // The message and notification go out even when the value does not change.
            set
            {
                _isSelected = value;
                Messenger.Default.Send(new SampleSelection(this, _isSelected));
                RaisePropertyChanged(() => IsSelected);
            }
        }
        #endregion

        /// <summary>
        /// Marks the sample selected without a message or notification, so listeners are not told
        /// of the change.
        /// </summary>
        public void SelectInSilentMode()
        {
            _isSelected = true;
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Names of up to 10 characters are kept whole; longer ones are cut to 10 characters plus
        /// the ellipsis, so a 15-character name becomes 13 characters ending in "...". Name must be
        /// set.
        /// </summary>
        public string NameTruncated
        {
            get
            {
                if (_name.Length <= 10)
                {
                    return _name;
                }

                return _name.Substring(0, 10) + ELLIPSIS;
            }
        }

        private int _color;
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
                    RaisePropertyChanged(() => Color);
                }
            }
        }

        private bool _isReference;
        public bool IsReference
        {
            get
            {
                return _isReference;
            }
            set
            {
                if (_isReference != value)
                {
                    _isReference = value;
                    RaisePropertyChanged(() => IsReference);
                }
            }
        }

        public Sample()
        {
        }

        /// <summary>
        /// Copies the fields through the property setters, so each value that differs raises a
        /// change notification.
        /// </summary>
        public Sample(Lorroza.Structs.zd_Sample zdSample)
        {
            Name = zdSample.m_sSampleName;
            Color = zdSample.m_SampleColor;
            IsReference = zdSample.m_bReferenceSample;
        }

        /// <summary>
        /// Matches on Name alone; null never matches.
        /// </summary>
        public bool IsIdMatch(Sample obj)
        {
            if (obj != null)
            {
                return Name == obj.Name;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares name, colour and reference flag; selection state is ignored.
        /// </summary>
        public bool Equals(Sample obj)
        {
            if (obj == null)
            {
                return false;
            }
            return (Name == obj.Name) && (Color == obj.Color) && (IsReference == obj.IsReference);
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendFormat("SampleName={0}, ", Name);
            text.AppendFormat("SampleColor={0}, ", Color);
            text.AppendFormat("IsReference={0}", IsReference);
            return text.ToString();
        }
    }
}
