/*
 * Adds theme-specific settings to the shared item model and keeps its own change flag next to the
 * base one, so that HasChanged reports edits on either level. Loading runs the base load first,
 * then fetches the theme row with BOTheme.SelectByID and copies its columns into the properties
 * through LoadThemeFromDataRow. Saving works only on a theme that already has an Id and an
 * unchanged DoPseudonymiseScormData. It saves contact info, the version through
 * ThemeVersioningCoordinator, catalog availability, excluded rating categories and, when the base
 * reports changes, assignments. One edit action is logged if any step reports a save.
 * PrepareItemContent turns the Id and FolderName into an ItemContent DTO.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using WELRODOR.Utils;

using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model;
using Veldabex.DataAccess;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Versioning;
using Veldabex.BizObjects.Versioning.Themes;
using Veldabex.Core;


namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ThemeModel : ItemModel
	{
		
		/// <summary>
		/// Change flag for the properties declared in this class; it is set through ChangeDetected,
		/// cleared by ResetChanges and combined with the base flag in HasChanged.
		/// </summary>
		private bool _hasChangedLocal = false;
		private String _author = String.Empty;
		/// <summary>
		/// Stays DateTime.MinValue until a theme row has been loaded.
		/// </summary>
		private DateTime _imported = DateTime.MinValue;
		private String _href = String.Empty;

		public ThemeModel()
			: base() 
		{
			ItemType = ItemType.Theme;
		}
		
		public ThemeModel(int version)
			: base(version)
		{
			ItemType = ItemType.Theme;
		}
		
		/// <summary>
		/// Every setter in this class calls this only when the new value differs from the stored
		/// one, so assigning the same value again leaves HasChanged false.
		/// </summary>
		protected void ChangeDetected() {
			_hasChangedLocal = true;
		}

		/// <summary>
		/// The local flag must be cleared here too; otherwise HasChanged would keep returning true
		/// after a reset because of the OR below.
		/// </summary>
		public override void ResetChanges() {
			base.ResetChanges();
			_hasChangedLocal = false;
		}

        /// <summary>
        /// True when either the base item or any theme-level property has changed.
        /// </summary>
        public override bool HasChanged {
			get {
				return base.HasChanged || _hasChangedLocal;
			}
		}

		private int? _themeStartingHeight;
		
		public int? ThemeHeight {
			get {
				return _themeStartingHeight;
			}
			set {
				if (_themeStartingHeight != value) {
					ChangeDetected();
					_themeStartingHeight = value;
				}
			}
		}

		private int? _themeStartingWidth;
		
		public int? ThemeWidth {
			get {
				return _themeStartingWidth;
			}
			set {
				if (_themeStartingWidth != value) {
					ChangeDetected();
					_themeStartingWidth = value;
				}
			}
		}
		
		private BOTheme.ThemeViewerOptions _themeViewerOptions;
		
		public BOTheme.ThemeViewerOptions ThemeViewerOptions {
			get {
				return _themeViewerOptions;
			}
			set {
				if (_themeViewerOptions != value) {
					ChangeDetected();
					_themeViewerOptions = value;
				}
			}
		}

		private String _folderName;
		
		[NotViewEquatable]
		public String FolderName {
			get {
				return _folderName;
			}
			set {
				if (_folderName != value) {
					ChangeDetected();
					_folderName = value;
				}
			}
		}

		private BOTheme.TargetDevice? _targetDevice;
		
		public BOTheme.TargetDevice? TargetDevice {
			get {
				return _targetDevice;
			}
			set {
				if (_targetDevice != value) {
					ChangeDetected();
					_targetDevice = value;
				}
			}
		}

		private String _playerId;
		
		public String PlayerId {
			get {
				return _playerId;
			}
			set {
				if (_playerId != value) {
					ChangeDetected();
					_playerId = value;
				}
			}
		}

		private bool _themeMustBeComplete;
		
		public bool ThemeMustBeComplete {
			get {
				return _themeMustBeComplete;
			}
			set {
				if (_themeMustBeComplete != value) {
					ChangeDetected();
					_themeMustBeComplete = value;
				}
			}
		}

		private bool _testsMustBePassed;
		
		public bool TestsMustBePassed {
			get {
				return _testsMustBePassed;
			}
			set {
				if (_testsMustBePassed != value) {
					ChangeDetected();
					_testsMustBePassed = value;
				}
			}
		}

		private bool _allExercisesMustBeCorrect;
		
		public bool AllExercisesMustBeCorrect {
			get {
				return _allExercisesMustBeCorrect;
			}
			set {
				if (_allExercisesMustBeCorrect != value) {
					ChangeDetected();
					_allExercisesMustBeCorrect = value;
				}
			}
		}

		private int? _keepScormDataDays;
		public int? KeepScormDataDays {
			get {
				return _keepScormDataDays;
			}
			set {
				if (_keepScormDataDays != value) {
					ChangeDetected();
					_keepScormDataDays = value;
				}
			}
		}

		private double? _statusThreshold;
		
		public double? StatusThreshold {
			get {
				return _statusThreshold;
			}
			set {
				if (_statusThreshold != value) {
					ChangeDetected();
					_statusThreshold = value;
				}
			}
		}
        
		[NotViewEquatable]
		public String Author {
			get {
				return _author;
			}
			set {
				if (_author != value) {
					ChangeDetected();
					_author = value;
				}
			}
		}
		
		[NotViewEquatable]
		public DateTime Imported {
			get {
				return _imported;
			}
			set {
				if (_imported != value) {
					ChangeDetected();
					_imported = value;
				}
			}
		}

		public String Href {
			get {
				return _href;
			}
			set {
				if (_href != value) {
					ChangeDetected();
					_href = value;
				}
			}
		}

		private int? _weight;
		
		[NotViewEquatable]
		public int? Weight {
			get {
				return _weight;
			}
			set {
				if (_weight != value) {
					ChangeDetected();
					_weight = value;
				}
			}
		}

		/// <summary>
		/// Read-only; LoadThemeFromDataRow writes the backing field directly, so this value never
		/// raises the change flag.
		/// </summary>
		private bool _examsAvailable;
		
		[NotViewEquatable]
		public bool ExamsAvailable {
			get {
				return _examsAvailable;
			}
		}
		
		private bool _exercisesAvailable;
		
		[NotViewEquatable]
		public bool ExercisesAvailable {
			get {
				return _exercisesAvailable;
			}
		}

		private double? _learningDuration;
		public double? LearningDuration {
			get
			{
				// Null, zero and negative stored durations all read back as null, e.g. a stored 0
				// returns null and a stored 1.5 returns 1.5. The setter still compares against the
				// raw field.
				return !_learningDuration.HasValue || _learningDuration <= 0 ? null : _learningDuration;
			}
			set {
				if (_learningDuration != value) {
					ChangeDetected();
					_learningDuration = value;
				}
			}
		}
		
		private String _learningObjective;
		public String LearningObjective {
			get {
				return _learningObjective;
			}
			set {
				if (_learningObjective != value) {
					ChangeDetected();
					_learningObjective = value;
				}
			}
		}
		
		private bool _doPseudonymiseScormData = false;
		/// <summary>
		/// @since 9.13. Replaces identifier values with session-specific values 
		/// if required by the SCORM standard.
		/// </summary>
		public bool DoPseudonymiseScormData {
			get {
				return _doPseudonymiseScormData;
			}
			set {
				if (_doPseudonymiseScormData != value) {
					ChangeDetected();
					_doPseudonymiseScormData = value;
				}
			}
		}

		/// <summary>
		/// Read-only. The value is copied from the row's ThemeManifestTitle column without going
		/// through ChangeDetected.
		/// </summary>
		private string _themeManifestTitle;
		public string ThemeManifestTitle
        {
			get {
				return _themeManifestTitle;
			}
		}

		private bool? _updateNotificationMailsending;
		public bool? UpdateNotificationMailsending {
			get {
				return _updateNotificationMailsending;
			}
			set {
				if (_updateNotificationMailsending != value) {
					ChangeDetected();
					_updateNotificationMailsending = value;
				}
			}
		}

		private string _updateNotificationText;
		public string UpdateNotificationText {
			get {
				return _updateNotificationText;
			}
			set {
				if (_updateNotificationText != value) {
					ChangeDetected();
					_updateNotificationText = value;
				}
			}
		}

		[NotViewEquatable]
		public string SaveVersion {
			get;
			set;
		}

		[NotViewEquatable]
		public string WbtVersion {
			get;
			set;
		}
		
		[NotViewEquatable]
		public string ManifestId {
			get;
			set;
		}

		[NotViewEquatable]
		public int? ImportedByUserId {
			get;
			set;
		}

		[NotViewEquatable]
		public string ImportedBy {
			get;
			set;
		}
		
		/// <summary>
		/// Manifest&thinsp;.&thinsp;xml contents, if any, when the import is in progress. After that, ManifestInformation.Title, the 
		/// only field of this object that is used, is preferable.
		/// </summary>
		[NotViewEquatable]
		public ThemeManifestInformation ManifestInformation {
			get;
			set;
		}

		[NotViewEquatable]
		public string URL {
			get;
			set;
		}
		
		/// <summary>
		/// Was displayed in education offer before.
		/// The suffix indicates that it is not used anymore (but kept to maintain DB schema compability).
		/// </summary>
		[NotViewEquatable]
		public bool DisplayInEducationOffer_old {
			get;
			set;
		}

		[NotViewEquatable]
		public bool IsExercise {
			get;
			set;
		}
		
		[NotViewEquatable]
		public int CalcStatusUseBestValues {
			get;
			set;
		}
		
		[NotViewEquatable]
		public int Published {
			get;
			set;
		}
		
		/// <summary>
		/// Version of the Veldabex WBT format to which this theme conforms. Not the same as the version of the theme!
		/// </summary>
		[NotViewEquatable]
		public string ThemeVersion
		{
			get;
			set;
		}
		
		
		
		// *** Data access and view helper methods ***
		
		/// <summary>
		/// Loads any data not loaded from the existing theme into
		/// this custom model.  It's done this way because we
		/// want to avoid more database calls (for performance
		/// reasons).
		/// </summary>
		/// <exception cref="Exception">Thrown if theme metadata could not be successfully loaded from the database.</exception>
		protected override void LoadDataFromDatabase(AppUser currentUser) {
			// The base load runs first. If no Id is set afterwards, a warning is logged and no
			// theme data is read.
			base.LoadDataFromDatabase(currentUser);
			
			//If the currently loaded Id is null, then there is no theme data to load.
			if(!this.Id.HasValue) {
				log.Warn("LoadDataFromDatabase() called when ThemeModel has null Id");
				return;
			}
			
			// LoadThemeFromDataRow catches its own exceptions and returns false, so a failed
			// mapping becomes one exception here that carries the Id and Version.
			if(!LoadThemeFromDataRow(BOTheme.SelectByID(this.Id.Value, currentUser.UserId, this.Version))) {
				throw new Exception($"Failed to load theme for id '{this.Id}' and version '{this.Version}'");
			}
		}

		/// <summary>
		/// Returns false if the theme could not be loaded from the row.
		/// </summary>
		public bool LoadThemeFromDataRow(DataRow themeRow)
		{
			try
			{
				// Most of these assignments go through the property setters, so any value that
				// differs from the current field also sets the local change flag.
				this.ThemeViewerOptions = (BOTheme.ThemeViewerOptions)themeRow["themeViewerOptions"];
				// Available only when ThemePublished is non-null and exactly 1. Published keeps
				// the raw number with null mapped to 0, e.g. a stored 2 gives Published 2 but not
				// available.
				this.IsAvailableForLearners = !themeRow.IsNull("ThemePublished") && Convert.ToInt32(themeRow["ThemePublished"]) == 1;
				this.Published = themeRow.IsNull("ThemePublished") ? 0 : Convert.ToInt32(themeRow["ThemePublished"]);
				this.FolderName = themeRow["importPath"].ToString();
				Tag = themeRow["tag"].ToString();
				// A null targetDevice becomes 0 before the cast to the enum.
				this.TargetDevice = (BOTheme.TargetDevice)DbUtil.GetColumnValue<int?>(themeRow, "targetDevice").GetValueOrDefault();
				this.PlayerId = DbUtil.GetColumnValue<string>(themeRow, "player_id");
				this.ThemeMustBeComplete = ((int)themeRow["calcStatusIncludeCompleted"]) > 0;
				this.TestsMustBePassed = ((int)themeRow["calcStatusIncludeExams"]) > 0;
				this.AllExercisesMustBeCorrect = ((int)themeRow["calcStatusIncludeExercises"]) > 0;
				var keepScormDataDays = DbUtil.GetColumnValue<int?>(themeRow, "keepScormDataDays");
				// Values below 1 are turned into null; e.g. 0 becomes null, 30 stays 30 and null
				// stays null.
				this.KeepScormDataDays = !keepScormDataDays.HasValue || keepScormDataDays >= 1 ? keepScormDataDays : null;
				// The as-cast yields null for DBNull or for a value that is not a double.
				this.StatusThreshold = themeRow["statusThreshold"] as double?;
				this.Author = themeRow["ThemeAuthorName"].ToString();
				this.Imported = (DateTime)themeRow["importedDate"];
				this.ImportedByUserId = themeRow["importedBy_user_id"] as int?;
				this.ImportedBy = themeRow["importedBy"].ToString();
				// These writes go straight to the fields because the properties have no setters;
				// the change flag is not touched.
				this._exercisesAvailable = ((int)themeRow["excercisesAvailable"]) == 1;
				this._examsAvailable = ((int)themeRow["examsAvailable"]) == 1;
				this.LearningDuration = DbUtil.GetColumnValue<double?>(themeRow, "learningDuration");
				this.LearningObjective = DbUtil.GetColumnValue<string>(themeRow, "learningObjective", string.Empty);
				// Width and height are written to the fields and not the properties, so loading
				// them never marks the model as changed.
				this._themeStartingWidth = themeRow["themeWidth"] as int?;
				this._themeStartingHeight = themeRow["themeHeight"] as int?;
				this._themeManifestTitle = themeRow["ThemeManifestTitle"].ToString();
				// WbtVersion and ThemeVersion are both filled from the same themeVersion column.
				this.WbtVersion = themeRow["themeVersion"].ToString();
				this.ManifestId = themeRow["manifest_id"].ToString();
				this.DoPseudonymiseScormData = (bool) themeRow["doPseudonymiseScormData"];
				this.UpdateNotificationMailsending = themeRow["updateNotificationMailsending"] as bool?;
				// A null notification text is stored as an empty string, not null.
				this.UpdateNotificationText = themeRow.IsNull("updateNotificationText") ? string.Empty : (string)themeRow["updateNotificationText"];
				
				//Below are properties that exist to satisfy a view that uses this model to display data, but the model has no corresponding
				//table data in the database to get data from.
				this.URL = themeRow["url"].ToString();
				this.DisplayInEducationOffer_old = CommonHelper.GetBool(themeRow["displayInEducationOffer_old"]);
				this.IsExercise = CommonHelper.GetBool(themeRow["isExercise"]);
				this.CalcStatusUseBestValues = (int)themeRow["calcStatusUseBestValues"];
				this.ThemeVersion = themeRow["themeVersion"].ToString();
				
				return true;
			}
			catch (Exception e)
			{
				// Any exception here, such as a missing column or a failed cast, is logged and
				// turned into false. Properties assigned before the failing column keep their new
				// values.
				log.ErrorFormat("{0}->{1}: {2}", "ItemModel", "LoadFromDataRow", e);
			}
			return false;
		}
		
		/// <exception cref="Exception" />
		/// <exception cref="InvalidOperationException" />
		/// <exception cref="SqlExceptionWrapper" />
		protected override void SaveDataToDatabase(AppUser currentUser) 
		{
			// Only existing themes can be saved here; there is no insert path in this method.
			if (this.Id == null)
			{
				throw new Exception("Can't call SaveDataToDatabase() for theme with no Id.  Theme must alread have been imported before saving.");
			}
			// The original model must be a ThemeModel for this cast. The check runs before the
			// null check on currentUser, so a pseudonymisation change fails first.
			if (((ThemeModel) _originalModel).DoPseudonymiseScormData != this.DoPseudonymiseScormData)
			{
				throw new InvalidOperationException("The value of DoPseudonymiseScormData may not change after import.");
			}

			var logAction = EnumAction.ActEditTheme;
			var logActionText = "Theme '{0}' updated.";
			
			if (currentUser == null) {
				throw new ArgumentNullException(nameof(currentUser));
			}
			var originalTheme = _originalModel as ThemeModel;
			// anythingSaved collects the result of each save step so that the final log entry is
			// written only when something was actually stored.
			bool anythingSaved = SaveContactInfo(currentUser.MandantId);

			#region Versioning related things.
			//Call the versificntrl to update the theme version
			var themeVersCoordinator = new ThemeVersioningCoordinator
			(
				new BizObjects.DataAccess.DbThemeData(),
				this.ItemData,
				new BOItemContents(),
				BOTheme.Instance,
				new BORecertificationExcludedTargetGroups(),
				new DbAuthorizationData(),
				new VersionCommitManager(new BizObjects.DataAccess.DbVersionData())
			);

			// The coordinator gets the original and the current model to compare. A failed result
			// aborts the save, but contact info saved above is not rolled back here.
			Result<bool> info = themeVersCoordinator.SaveVersion(originalTheme, this,
				currentUser.Mandator.Id, currentUser.UserId);
			if (info.Failure) {
				throw new Exception("Error saving the version details for ThemeModel");
			}

			anythingSaved |= info.Value;

			#endregion Versioning related things.

			// These two steps run on every save, whatever the change flags say.
			anythingSaved |= SaveEduCatalogAvailableForTargetGroupsAndOrgUnits();
			anythingSaved |= SaveExcludedRatingCategories();

			// Only the base change flag gates the assignment save; theme-level edits alone do not
			// trigger it.
			if(base.HasChanged) {
				anythingSaved |= SaveAssignments(currentUser);
			}
			 
			// At most one log entry per save, with the theme Title in the message.
			if (anythingSaved) {
				currentUser.LogAction(logAction, String.Format(logActionText, this.Title), 0, this.Id);
			}
		}
		
		/// <summary>
		/// Needs both an Id and a non-empty FolderName; the folder name becomes the content Name in
		/// the returned DTO.
		/// </summary>
		public Core.DTO.ItemContent PrepareItemContent(Guid mandatorId, string contentTypeFolder) {
			if(!this.Id.HasValue) {
				throw new ApplicationException("Item content cannot be prepared for a theme with no Id.");
			}
			if(String.IsNullOrEmpty(this.FolderName)) {
				throw new ApplicationException("Item content cannot be prepared for a theme with a null or empty folder name.");
			}

			return new Core.DTO.ItemContent() {
				ItemId = this.Id.Value,
			MandatorId = mandatorId,
			Name = this.FolderName,
			ContentTypeFolder = contentTypeFolder
			};
		}
	}

}
