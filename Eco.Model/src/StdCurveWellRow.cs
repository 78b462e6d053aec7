/*
 * Holds a well row's standard-curve results: a quantity, its mean and standard deviation, a unit
 * and an out-of-range flag, on top of WellRow. Each setter raises a change notification for the
 * raw value and, where one exists, its rounded read-only companion, so bound views refresh both.
 * ClearCalculatedData nulls the three numeric results through those setters, so listeners hear
 * about the reset.
 */
using System;
using System.Text;
using Eco.Common;

namespace Eco.Model
{
    [Serializable]
    public class StdCurveWellRow : WellRow
    {
        /// <summary>
        /// The body is empty and the base is reached through its parameterless constructor, so
        /// every field starts at its default.
        /// </summary>
        public StdCurveWellRow(object obj) { }
        public StdCurveWellRow(WellSlot slot, int fileHandle) : base(slot, fileHandle) { }

        private double? _quantity;
        private double? _quantityMean;
        private double? _quantityStdDev;
        private string _quantityUnit;
        private bool _isUnknownSampleOutOfRange;

        public double? Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
                RaisePropertyChanged(() => QuantityRound);
            }
        }
        /// <summary>
        /// Computed on every read rather than stored, which is why the Quantity setter must also
        /// notify for this property.
        /// </summary>
        public double? QuantityRound { get { return Rounding7Digits(Quantity); } }

        public double? QuantityMean
        {
            get { return _quantityMean; }
            set
            {
                _quantityMean = value;
                RaisePropertyChanged(() => QuantityMean);
                RaisePropertyChanged(() => QuantityMeanRound);
            }
        }
        public double? QuantityMeanRound { get { return Rounding7Digits(QuantityMean); } }

        public double? QuantityStdDev
        {
            get { return _quantityStdDev; }
            set
            {
                _quantityStdDev = value;
                RaisePropertyChanged(() => QuantityStdDev);
                RaisePropertyChanged(() => QuantityStdDevRound);
            }
        }
        /// <summary>
        /// Uses two-digit rounding, unlike the seven digits used for Quantity and QuantityMean.
        /// </summary>
        public double? QuantityStdDevRound { get { return Rounding2Digits(QuantityStdDev); } }

        public string QuantityUnit
        {
            get { return _quantityUnit; }
            set
            {
                _quantityUnit = value;
                RaisePropertyChanged(() => QuantityUnit);
            }
        }

        public bool IsUnknownSampleOutOfRange
        {
            get { return _isUnknownSampleOutOfRange; }
            set
            {
                // Unlike the other setters, this one notifies only on an actual change, so setting
                // the same value twice raises nothing.
                if (_isUnknownSampleOutOfRange != value)
                {
                    _isUnknownSampleOutOfRange = value;
                    RaisePropertyChanged(() => IsUnknownSampleOutOfRange);
                }
            }
        }

        public override void ClearCalculatedData()
        {
            base.ClearCalculatedData();
            // QuantityUnit and IsUnknownSampleOutOfRange are left as they are.
            Quantity = null;
            QuantityMean = null;
            QuantityStdDev = null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}, ", base.ToString());
            // A null nullable formats as an empty string, giving e.g. "Quantity=, " after a clear.
            sb.AppendFormat("Quantity={0}, ", Quantity);
            sb.AppendFormat("QuantityMean={0}, ", QuantityMean);
            sb.AppendFormat("QuantityStdDev={0}", QuantityStdDev);
            return sb.ToString();
        }
    }
}
