using System;


namespace Veldabex.Core.DTO
{
	public class Theme
	{
		public Guid Id { get; set; }
		public Guid MandatorId { get; set; }
		public int Version { get; set; }
		public string Url { get; set; }
		/// <summary>
		/// Published is an int, not a bool, so more than two states fit.
		/// </summary>
		public int Published { get; set; }
		public DateTime ImportedDate { get; set; }
		public bool DisplayInEducationOffer_old { get; set; }
		public bool IsExercise { get; set; }
		public int ThemeViewerOptions { get; set; }
		public string ThemeVersion { get; set; }
		/// <summary>
		/// Nullable, so null stays distinct from zero days.
		/// </summary>
		public int? KeepScormDataDays { get; set; }
		/// <summary>
		/// These four settings are typed int, not bool, so values other than 0 and 1 fit.
		/// </summary>
		public int CalcStatusIncludeCompleted { get; set; }
		public int CalcStatusIncludeExercises { get; set; }
		public int CalcStatusIncludeExams { get; set; }
		public int CalcStatusUseBestValues { get; set; }
		/// <summary>
		/// The status threshold factor. If null: use AppSetting
		/// </summary>
		public double? StatusThreshold { get; set; }
		/// <summary>
		/// The SCORM Manifest identifier
		/// </summary>
		public string Manifest_id { get; set; }
		/// <summary>
		/// The SCORM Player (or SCORM_1_2) identifier
		/// </summary>
		public string Player_id { get; set; }
		/// <summary>
		/// The import path.
		/// </summary>
		public string ImportPath { get; set; }
		public int? ImportedBy_user_id { get; set; }

		public int TargetDevice { get; set; }

		public string LearningObjective { get; set; }

        public double? LearningDuration { get; set; }

		// DTO request parameters
		public int? ThemeWidth { get; set; }
		public int? ThemeHeight { get; set; }
		public bool DoPseudonymiseScormData { get; set; }
		/// <summary>
		/// Nullable bool: null is a third state beside true and false.
		/// </summary>
		public bool? UpdateNotificationMailsending { get; set; }
		public string UpdateNotificationText { get; set; }
	}
}
