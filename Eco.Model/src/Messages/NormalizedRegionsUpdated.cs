/*
 * Message carrying the analysis setting whose normalized regions changed; the setting is fixed at
 * construction.
 */
using Eco.Model.AnalysisSettings;

namespace Eco.Model.Messages
{
    public class NormalizedRegionsUpdated
    {
        private readonly AnalysisSetting _setting;

        public AnalysisSetting AnalysisSetting
        {
            get { return _setting; }
        }

        public NormalizedRegionsUpdated(AnalysisSetting setting)
        {
            _setting = setting;
        }
    }
}
