using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model;


namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	/// <summary>
	/// Admin model for one library entry, keyed by a Guid. Every setter calls ChangeDetected only
	/// when the new value differs, so assigning the same value does not mark the model as changed.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class LibraryEntryModel : AbstractModelBase<Guid>, ITitledModel
	{

		/// <summary>
		/// Starts non-null, so the first load passes this language to SelectSingle unless the
		/// caller sets LanguageId beforehand.
		/// </summary>
		private int? _languageId = 1031;
		private String _title;
		private String _titleForLearners;
		private String _description;
		private String _folderName;
		private String _href = String.Empty;
		private int? _weight;
		private Guid? _selectedTopicId;
		private Guid? _selectedMediaId;

		public Nullable<int> LanguageId {
			get { 
				return _languageId; 
			}
			set {
				// Nullable Equals also handles the null case: null to null is no change, and null
				// to a value is a change.
				if(! _languageId.Equals(value)) {
					ChangeDetected();
					_languageId = value;
				}
			}
		}
		public String Title 
		{
			get { return _title; }
			
			set { 
				if (_title != value) {
					ChangeDetected();
					_title = value;
				}
			}
		}

		public String TitleForLearners
		{
			get { return _titleForLearners; }
			
			set { 
				if (_titleForLearners != value) {
					ChangeDetected();
					_titleForLearners = value;
				}
			}
		}
		
		public String Description
		{
			get { return _description; }
			
			set { 
				if (_description != value) {
					ChangeDetected();
					_description = value;
				}
			}
		}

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

		[NotViewEquatable]
		public Nullable<int> Weight {
			get { 
				return _weight; 
			}
			set {
				if(! _weight.Equals(value)) {
					ChangeDetected();
					_weight = value;
				}
			}
		}

		public Nullable<Guid> SelectedTopicId {
			get { return _selectedTopicId; }
			set {
				if (_selectedTopicId != value) {
					ChangeDetected();
					_selectedTopicId = value;
				}
			}
		}

		public Nullable<Guid> SelectedMediaId {
			get { return _selectedMediaId; }
			set {
				if (_selectedMediaId != value) {
					ChangeDetected();
					_selectedMediaId = value;
				}
			}
		}
		
		/// <summary>
		/// Holds target groups that are not assigned, filled from rows whose Assigned column is
		/// null. Add and Remove always flag a change, even for a duplicate add or a remove that
		/// finds nothing. Remove drops only the first match.
		/// </summary>
		private List<Int32> _assignedTargetGroupIDsSrc = new List<Int32>();

		public void AddToAssignedTargetGroupIDsSrc(Int32 id) {
			_assignedTargetGroupIDsSrc.Add(id);
			ChangeDetected();
		}

		public void RemoveFromAssignedTargetGroupIDsSrc(Int32 id) {
			_assignedTargetGroupIDsSrc.Remove(id);
			ChangeDetected();
		}

		public void ClearAssignedTargetGroupIDsSrc() {
			_assignedTargetGroupIDsSrc.Clear();
			ChangeDetected();
		}

		[NotViewEquatable]
		public List<Int32> AssignedTargetGroupIDsSrc {
			get {
				return _assignedTargetGroupIDsSrc;
			}
		}
		
		private List<Int32> _assignedTargetGroupIDsDst = new List<Int32>();

		public void AddToAssignedTargetGroupIDsDst(Int32 id) {
			_assignedTargetGroupIDsDst.Add(id);
			ChangeDetected();
		}

		public void RemoveFromAssignedTargetGroupIDsDst(Int32 id) {
			_assignedTargetGroupIDsDst.Remove(id);
			ChangeDetected();
		}

		public void ClearAssignedTargetGroupIDsDst() {
			_assignedTargetGroupIDsDst.Clear();
			ChangeDetected();
		}

		/// <summary>
		/// Holds the assigned target groups. Only this list is written back on save.
		/// </summary>
		public List<Int32> AssignedTargetGroupIDsDst {
			get {
				return _assignedTargetGroupIDsDst;
			}
		}
		
		/// <summary>
		/// These must match the column names returned by the BO queries. LoadDataFromDatabase also
		/// uses the "id" and "Assigned" literals directly.
		/// </summary>
		public static class ColumnNames
		{
			public const String Id = "id";
			public const String Assigned = "Assigned";
			public const String TargetGroupId = "TarGrpId";
			public const String TargetGroupTitle = "TarGrpName";
			public const String LanguageId = "language_id";
			public const String Title = "title";
			public const String TitleForLearnersAdmin = "titleForLearnersAdmin";
			public const String Href = "href";
			public const String FolderName = "folderName";
			public const String Description = "description";
			public const String Weight = "weight";
		}

		public string ModelTitle {
			get {
				return this.Title;
			}
		}

		/// <summary>
		/// Load all data for a LibraryEntry from the database.  If a FolderName was specified, the LibraryEntry is initially found by
		/// that, and the Id property is set if the FolderName was found.  Once the Id property is set, then the rest of the LibraryEntry's
		/// data is looked up using its Id. 
		/// </summary>
		/// <param name="currentUser">The currently logged in user.</param>
		protected override void LoadDataFromDatabase(AppUser currentUser) {
			// The FolderName lookup runs only when no Id is set, so an existing Id always wins
			// over the folder name.
			if (!String.IsNullOrEmpty(this.FolderName) && this.Id == null) {
				// attempt to find the diraectory in the document table and get the document id
				var docData = ((IDocumentData)new BODocuments()).GetDocument(this.FolderName, currentUser.Mandator.Id, currentUser.UserId);
				if (docData != null) {
					Id = docData.Id;
				}
			}
			
			//If the Id was not loaded from the FolderName, then there is no library entry to get data for.
			if(this.Id == null) {
				return;
			}
			
			// Captured before LanguageId is overwritten from the row, which may be null. The
			// category lookups then fall back from the stored language to the requested one, then
			// to the user's language.
			var requestedLanguageId = LanguageId;
			var libraryData = BOLibrary.SelectSingle(this.Id.Value, currentUser, LanguageId);//Id cannot be null()
			this.LanguageId = libraryData.IsNull(ColumnNames.LanguageId) ? (int?)null : (int)libraryData[ColumnNames.LanguageId];
			// DBNull.ToString() gives an empty string, so null text columns load as "" rather than
			// null.
			this.Title = libraryData[ColumnNames.Title].ToString();
			this.TitleForLearners = libraryData.IsNull(ColumnNames.TitleForLearnersAdmin) ? null : libraryData[ColumnNames.TitleForLearnersAdmin].ToString();
			this.Description = libraryData[ColumnNames.Description].ToString();
			this.FolderName = libraryData[ColumnNames.FolderName].ToString();
			this.Href = libraryData[ColumnNames.Href].ToString();
			this.Weight = libraryData.IsNull(ColumnNames.Weight) ? (int?)null : (int)libraryData[ColumnNames.Weight];

			// Only the first category row with a non-null Assigned is used. If no row is assigned,
			// SelectedTopicId keeps its current value.
			foreach(DataRow catRow in BOCategories.SelectByLibraryId(BOCategories.CategoryType.THEMEN, BOCategories.CategoryContentType.CT_TOPIC, 
				                                                 this.Id.Value, this.LanguageId ?? requestedLanguageId ?? currentUser.LanguageId, 
				                                                 currentUser.Mandator.Id).Rows) {
				if (!catRow.IsNull("Assigned")) {
					this.SelectedTopicId = (Guid)catRow["id"];
					break;
				}
			}

			foreach(DataRow catRow in BOCategories.SelectByLibraryId(BOCategories.CategoryType.THEMEN, BOCategories.CategoryContentType.CT_DEVICE, 
				                                                 this.Id.Value, this.LanguageId ?? requestedLanguageId ?? currentUser.LanguageId, 
				                                                 currentUser.Mandator.Id).Rows) {
				if (!catRow.IsNull("Assigned")) {
					this.SelectedMediaId = (Guid)catRow["id"];
					break;
				}
			}

			// Each row goes into exactly one of the two lists. Rows are appended to whatever the
			// lists already hold.
			foreach(DataRow row in BOTargetGroup.SelectByLibrary(this.Id.Value, false, currentUser.Mandator.Id, currentUser).Rows) {
				Int32 tarGrpId = (Int32)row[ContentManagement.LibraryEntryModel.ColumnNames.TargetGroupId];
				if (row["Assigned"] != DBNull.Value) {
					this.AddToAssignedTargetGroupIDsDst(tarGrpId);
				} else {
					this.AddToAssignedTargetGroupIDsSrc(tarGrpId);
				}
			}
		}
		
		/// <summary>
		/// If the LibraryEntry currently has an Id with a value, then the data for that id is updated; otherwise, a new library
		/// entry is imported into the library.  
		/// </summary>
		/// <param name="currentUser">The currently logged in user.</param>
		protected override void SaveDataToDatabase(AppUser currentUser) {
			// Example: Dst [3, 7, 12] becomes "3,7,12", and an empty list becomes "".
			String targetGroupsToString = String.Join(",", this._assignedTargetGroupIDsDst.ToArray());
			// A set Id means Update. Import takes its arguments in a different order (Title before
			// Href, target groups after the user id), so check the order when editing either call.
			if(this.Id != null) {
				BOLibrary.Update(
					BOLibrary.LibraryType.Library
					,this.Id.Value
					,this.Href
					,this.Description
					,this.Title
					,this.TitleForLearners
					,this.SelectedMediaId
					,this.SelectedTopicId
					,new List<Guid>()
					,targetGroupsToString
					,currentUser.Mandator.Id
					,currentUser.UserId
					,this.Weight
					,this.LanguageId
				);
				// TitleForLearners may be null, in which case the log reads "Library '' updated."
				currentUser.LogAction(EnumAction.ActEditLibrary, String.Format("Library '{0}' updated.", this.TitleForLearners), 0, this.Id);
			} else {
				BOLibrary.Import(
					BOLibrary.LibraryType.Library
					, this.FolderName
					, this.Title
					, this.Href
					, this.Description
					, this.TitleForLearners
					, this.SelectedMediaId
					, this.SelectedTopicId
					, new List<Guid>()
					, currentUser.Mandator.Id
					, currentUser.UserId
					, targetGroupsToString
					, this.Weight
					, this.LanguageId
				);
				currentUser.LogAction(EnumAction.ActImportLibrary, String.Format("Library '{0}' imported.", this.TitleForLearners), 0, this.Id);
			}
		}
		
		/// <summary>
		/// Creates a new instance of a <see cref="ValidationResult" /> with the provided error message.
		/// </summary>
		/// <param name="errorMessageResourceKey">The error message that explains the reason for the validation error.</param>
		/// <param name="controlNameResourceKey">The name of the control in the model that was being validated.</param>
		/// <param name="mandator">The mandator used to get the right resource strings</param>
		/// <returns>The invalid validation result.</returns>
		protected ValidationResult InvalidResult(String errorMessageResourceKey, String controlNameResourceKey, Mandator mandator) {
			// Both the message and the member name are localized resource strings, not property
			// names.
			return new ValidationResult(mandator.ResourceString(errorMessageResourceKey),
			                            new String[] { mandator.ResourceString(controlNameResourceKey) });
		}

		/// <summary>
		/// Validate all the elements in this model.
		/// </summary>
		/// <param name="validationContext">this context is not used</param>
		/// <param name="mandator">the mandator that is required to get the correct logging string</param>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator) {
			// Collects every failure instead of stopping at the first one. Exceptions are turned
			// into results, so the caller always gets a list back.
			List<ValidationResult> results = new List<ValidationResult>();
			try
			{
				//Check if the user didn't enter a title
				if (String.IsNullOrEmpty(Title))
				{
					results.Add(InvalidResult("AdminTool.General.Error.TitleNotEmptyMessage", "AdminTool.General.Caption.Title", mandator));
				}
				else if(Title.Length > 254)
				{
					results.Add(InvalidResult("AdminTool.General.Error.Title.TooLong", "AdminTool.General.Caption.Title", mandator));
				}
				if(!String.IsNullOrEmpty(TitleForLearners) && TitleForLearners.Length > 254)
				{
					results.Add(InvalidResult("AdminTool.General.Error.Title.TooLong", "ThemaImportTitleForLearners", mandator));
				}
				// A topic is required, but a media selection is not.
				if (!this.SelectedTopicId.HasValue) {
					results.Add(InvalidResult("AdminTool.General.Error.Category.Empty", "LibraryContentTopicTitle", mandator));
				}
			}
			catch (ValidationException e)
			{
				results.Add(e.ValidationResult);
			}
			catch (Exception e)
			{
				results.Add(new ValidationResult(e.Message));
			}
			return results;
		}
	}

}
