/*
 * Collects fixed vocabulary term lists as public static string arrays, one per vocabulary element,
 * together with the source name they belong to. Nothing here looks values up or checks them;
 * callers read the arrays directly, and the terms keep the order in which they are listed.
 */
namespace Veldabex.Ims.Metadata
{
	/// <summary>
	/// The "LOMv1.0" vocabularies of IMS Learning Resource Meta-data 1.2 (IEEE LOM 1.0):
	/// the values allowed for each vocabulary element, in the case the catalog spells them.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public static class LOM1_0CatalogValues
	{
		/// <summary>
		/// Name of the source that all the arrays below belong to.
		/// </summary>
		public const string Source = "LOMv1.0";

		public static readonly string[] GeneralStructure = { "Collection", "Mixed", "Linear", "Hierarchical", "Networked", "Branched", "Parceled", "Atomic" };

		/// <summary>
		/// The aggregation levels are the strings "1" to "4", not numbers, so they compare as text.
		/// </summary>
		public static readonly string[] GeneralAggregationlevel = { "1", "2", "3", "4" };

		public static readonly string[] LifecycleStatus = { "Draft", "Final", "Revised", "Unavailable" };

		/// <summary>
		/// Multi-word terms such as "Graphical Designer" are spelled with spaces and capitals
		/// exactly as listed.
		/// </summary>
		public static readonly string[] LifecycleContributeRole = { "Author", "Publisher", "Unknown", "Initiator", "Terminator", "Validator", "Editor", "Graphical Designer", "Technical Implementer", "Content Provider", "Technical Validator", "Educational Validator", "Script Writer", "Instructional Designer", "Subject Matter Expert" };

		public static readonly string[] MetametadataContributeRole = { "Creator", "Validator" };

		public static readonly string[] TechnicalRequirementType = { "Operating System", "Browser" };

		public static readonly string[] TechnicalRequirementName = { "PC-DOS", "MS-Windows", "MacOS", "Unix", "Multi-OS", "None", "Any", "Netscape Communicator", "Microsoft Internet Explorer", "Opera", "Amaya" };

		public static readonly string[] EducationalInteractivitytype = { "Active", "Expositive", "Mixed", "Undefined" };

		public static readonly string[] EducationalLearningresourcetype = { "Exercise", "Simulation", "Questionnaire", "Diagram", "Figure", "Graph", "Index", "Slide", "Table", "Narrative Text", "Exam", "Experiment", "Problem Statement", "Self Assessment", "Lecture" };

		/// <summary>
		/// Interactivity level and semantic density list the same five lower-case terms in the same
		/// order, yet they are kept as separate arrays.
		/// </summary>
		public static readonly string[] EducationalInteractivitylevel = { "very low", "low", "medium", "high", "very high" };

		public static readonly string[] EducationalSemanticdensity = { "very low", "low", "medium", "high", "very high" };

		public static readonly string[] EducationalIntendedenduserrole = { "Teacher", "Author", "Learner", "Manager" };

		public static readonly string[] EducationalContext = { "Primary Education", "Secondary Education", "Higher Education", "University First Cycle", "University Second Cycle", "University Postgrade", "Technical School First Cycle", "Technical School Second Cycle", "Professional Formation", "Continuous Formation", "Vocational Training" };

		public static readonly string[] EducationalDifficulty = { "very easy", "easy", "medium", "difficult", "very difficult" };

		public static readonly string[] RightsCost = { "yes", "no" };

		public static readonly string[] RightsCopyrightandotherrestrictions = { "yes", "no" };

		/// <summary>
		/// Relation kinds are listed in pairs of a term and its converse, e.g. IsPartOf and
		/// HasPart, IsVersionOf and HasVersion.
		/// </summary>
		public static readonly string[] RelationKind = { "IsPartOf", "HasPart", "IsVersionOf", "HasVersion", "IsFormatOf", "HasFormat", "References", "IsReferencedBy", "IsBasedOn", "IsBasisFor", "Requires", "IsRequiredBy" };

		public static readonly string[] ClassificationPurpose = { "Discipline", "Idea", "Prerequisite", "Educational Objective", "Accessibility Restrictions", "Educational Level", "Skill Level", "Security Level" };
	}
}
