/*
 * Message type carrying one settable flag, SuppressGraphUpdate, for recipients.
 */
namespace Eco.Model.Messages
{
    public class AnalysisRequest
    {
        public bool SuppressGraphUpdate { get; set; }
    }
}
