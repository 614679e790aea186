using EasyFirewall.Model.Enums;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that the user has seen analysis results.
    /// </summary>
    public class AnalysisResultsAcknowledged
    {
        /// <summary>
        /// The problem type seen, or null for all.
        /// </summary>
        public AnalysisProblemType? ProblemType { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public AnalysisResultsAcknowledged(AnalysisProblemType? problemType)
        {
            ProblemType = problemType;
        }
    }
}
