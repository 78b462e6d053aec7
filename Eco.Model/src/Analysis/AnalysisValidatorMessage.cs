/*
 * Holds the outcome of an analysis validation. A new instance starts as MetAllConditions with an
 * empty message, and CanContinue or NotAnalyzable each overwrite both the type and the message, so
 * the last call wins.
 */
namespace Eco.Model.Analysis
{
    public class AnalysisValidatorMessage
    {
        public string Message;
        public AnalysisValidationType Type;

        public enum AnalysisValidationType
        {
            MetAllConditions,
            CanContinue,
            NotAnalyzable,
        }

        public AnalysisValidatorMessage()
        {
            Type = AnalysisValidationType.MetAllConditions;
            Message = string.Empty;
        }

        public void CanContinue(string message)
        {
            Type = AnalysisValidationType.CanContinue;
            Message = message;
        }

        public void NotAnalyzable(string message)
        {
            Type = AnalysisValidationType.NotAnalyzable;
            Message = message;
        }
    }        
}
