namespace Veldabex.BizObjects
{
    public sealed partial class BOItems
    {
        /// <summary>
        /// Column names of the item data rows (tblItems and the item selects).
        /// </summary>
        public static class Columns
        {
            public const string Title = "title";
            public const string TitleForLearners = "titleForLearners";
            public const string TitleForLearnersAdmin = "titleForLearnersAdmin";
            public const string Tag = "tag";
            public const string IsLinkGenerated = "isLinkGenerated";
            public const string IsInfoLinkGenerated = "isInfoLinkGenerated";
            public const string Costs = "costs";
            public const string CancellationPolicy = "cancellationPolicy";
            public const string Requirements = "requirements";
            public const string Deleted = "deleted";
        }

        /// <summary>
        /// Scoring mode of a module (tblModules.scoringMode).
        /// </summary>
        public enum ScoringMode
        {
            NoScore = 0
        }
    }
}
