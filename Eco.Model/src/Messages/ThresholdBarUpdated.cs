using Eco.Model.AnalysisSettings;

namespace Eco.Model.Messages
{
    /// <summary>
    /// Message published when the thresholds that the graph draws as bars change.
    /// </summary>
    public class ThresholdBarUpdated
    {
        private readonly AnalysisSetting _setting;

        public AnalysisSetting AnalysisSetting
        {
            get { return _setting; }
        }

        public ThresholdBarUpdated(AnalysisSetting setting)
        {
            _setting = setting;
        }
    }
}
