/*
 * Holds the relative-quantification results for one well on top of the data inherited from
 * WellRow. Each of the seven results is a nullable double. Every setter raises a change
 * notification for the value itself and for a read-only rounded companion that is recomputed on
 * each read. ClearCalculatedData resets the base data first and then sets all seven results back
 * to null, and ToString appends them after the base text.
 */
using System;
using System.Text;

namespace Eco.Model
{
    [Serializable]
    public class RqWellRow : WellRow
    {
        /// <summary>
        /// Null is the cleared state that ClearCalculatedData restores.
        /// </summary>
        private double? _deltaCq;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? DeltaCq
        {
            get { return _deltaCq; }
            set
            {
                _deltaCq = value;
                // The second notification is needed because DeltaCqRound has no setter or field of
                // its own. Without it, anything bound to the rounded value would keep showing the
                // old number.
                RaisePropertyChanged(() => DeltaCq);
                RaisePropertyChanged(() => DeltaCqRound);
            }
        }
        /// <summary>
        /// This is computed from DeltaCq on every read and never stored, so a null DeltaCq is
        /// passed straight into Rounding2Digits.
        /// </summary>
        public double? DeltaCqRound { get { return Rounding2Digits(DeltaCq); } }

        private double? _deltaCqMean;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? DeltaCqMean
        {
            get { return _deltaCqMean; }
            set
            {
                _deltaCqMean = value;
                RaisePropertyChanged(() => DeltaCqMean);
                RaisePropertyChanged(() => DeltaCqMeanRound);
            }
        }
        public double? DeltaCqMeanRound { get { return Rounding2Digits(DeltaCqMean); } }

        private double? _deltaCqStdDev;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? DeltaCqStdDev
        {
            get { return _deltaCqStdDev; }
            set
            {
                _deltaCqStdDev = value;
                RaisePropertyChanged(() => DeltaCqStdDev);
                RaisePropertyChanged(() => DeltaCqStdDevRound);
            }
        }
        public double? DeltaCqStdDevRound { get { return Rounding2Digits(DeltaCqStdDev); } }

        private double? _deltaDeltaCq;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? DeltaDeltaCq
        {
            get { return _deltaDeltaCq; }
            set
            {
                _deltaDeltaCq = value;
                RaisePropertyChanged(() => DeltaDeltaCq);
                RaisePropertyChanged(() => DeltaDeltaCqRound);
            }
        }
        public double? DeltaDeltaCqRound { get { return Rounding2Digits(DeltaDeltaCq); } }

        /// <summary>
        /// Rq and its two bounds follow the same setter pattern as the delta values.
        /// </summary>
        private double? _rq;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? Rq
        {
            get { return _rq; }
            set
            {
                _rq = value;
                RaisePropertyChanged(() => Rq);
                RaisePropertyChanged(() => RqRound);
            }
        }
        /// <summary>
        /// Rq and its bounds use Rounding7Digits instead of the Rounding2Digits used by the delta
        /// values.
        /// </summary>
        public double? RqRound { get { return Rounding7Digits(Rq); } }

        private double? _rqLowerBound;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? RqLowerBound
        {
            get { return _rqLowerBound; }
            set
            {
                _rqLowerBound = value;
                RaisePropertyChanged(() => RqLowerBound);
                RaisePropertyChanged(() => RqLowerBoundRound);
            }
        }
        public double? RqLowerBoundRound { get { return Rounding7Digits(RqLowerBound); } }

        private double? _rqUpperBound;
        [DataUsage(DataUsage.ApplicationOnly | DataUsage.PostRun)]
        public double? RqUpperBound
        {
            get { return _rqUpperBound; }
            set
            {
                _rqUpperBound = value;
                RaisePropertyChanged(() => RqUpperBound);
                RaisePropertyChanged(() => RqUpperBoundRound);
            }
        }
        public double? RqUpperBoundRound { get { return Rounding7Digits(RqUpperBound); } }

        /// <summary>
        /// This implicitly runs WellRow's parameterless constructor, so no slot or file handle is
        /// set here.
        /// </summary>
        public RqWellRow(object obj)
        {
        }

        public RqWellRow(WellSlot slot, int fileHandle) : base(slot, fileHandle)
        {
        }

        /// <summary>
        /// Clears all calculated data.
        /// </summary>
        public override void ClearCalculatedData()
        {
            // Base data is cleared before this class's own fields. Each assignment below goes
            // through its setter, so the seven resets raise fourteen change notifications.
            base.ClearCalculatedData();

            DeltaCq = null;
            DeltaCqMean = null;
            DeltaCqStdDev = null;
            DeltaDeltaCq = null;
            Rq = null;
            RqLowerBound = null;
            RqUpperBound = null;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // AppendFormat writes a null nullable value as empty text, so a cleared row prints
            // entries such as "Rq=, ".
            sb.AppendFormat("{0}, ", base.ToString());
            sb.AppendFormat("DeltaCq={0}, ", DeltaCq);
            sb.AppendFormat("DeltaCqMean={0}, ", DeltaCqMean);
            sb.AppendFormat("DeltaCqStdDev={0}, ", DeltaCqStdDev);
            sb.AppendFormat("DeltaDeltaCq={0}, ", DeltaDeltaCq);
            sb.AppendFormat("Rq={0}, ", Rq);
            sb.AppendFormat("RqLowerBound={0}, ", RqLowerBound);
            // Only this final entry has no trailing ", " separator.
            sb.AppendFormat("RqUpperBound={0}", RqUpperBound);

            return sb.ToString();
        }
    }
}
