/*
 * Admin-tool model for a link item that adds a category id and a URL to ItemModel. Those two
 * fields are tracked by a local flag, which HasChanged combines with the base state and
 * ResetChanges clears. Loading fetches the link through BOLinks, using the versioned lookup when
 * Version is set, and copies only the two link fields. Saving goes through a
 * LinkVersioningCoordinator that compares against the original model, and it logs a create or edit
 * action when the coordinator reports success with a true value. Validate adds URL checks only
 * after base validation passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Versioning;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable]
    public class LinkModel : ItemModel
    {
	    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LinkModel));

		#region Local Vars
		/// <summary>
		/// Set by the CategoryId and Url setters and kept separate from the base class's change
		/// tracking.
		/// </summary>
		private bool     _hasChangedLocal;
		private Guid?    _categoryId;
		private string   _url;

		#endregion

		#region Constructors

		public LinkModel()
		{
			ItemType = ItemType.Link;
		}

		public LinkModel(int version)
			: base(version)
		{
			ItemType = ItemType.Link;
		}

		#endregion

		#region HasChanged
		public override bool HasChanged
		{
			get
			{
				return base.HasChanged || 
						_hasChangedLocal;
			}
		}
		#endregion 

		#region CategoryId

		public Guid? CategoryId
		{
			get { return _categoryId; }
			set
			{
				if (_categoryId == value) return;

				_categoryId = value;
				_hasChangedLocal = true;
			}
		}

		#endregion CategoryId

		#region Url

		public string Url
		{
			get { return _url; }
			set
			{
				if (value == _url) return;

				_url = value;
				_hasChangedLocal = true;
			}
		}

		#endregion Url

		public override void ResetChanges()
		{
			base.ResetChanges();
			_hasChangedLocal = false;
		}

		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
			// Without an Id, even the base load is skipped and only a warning is logged.
			if (Id == null)
			{
                Log.Warn("LoadDataFromDatabase() called when Id is null");
				return;
			}

			base.LoadDataFromDatabase(currentUser);

			ILinkData linkService = new BOLinks();

			LinkModel linkModel;
			if (Version.HasValue)
				linkModel = linkService.GetLink((Guid)Id, (int)Version, currentUser);
			else
				linkModel = linkService.GetLink((Guid)Id, currentUser);

			if (linkModel == null)
			{
				Log.WarnFormat("Failed to retrieve Link for Id '{0}' when calling LoadFromDatabase.",(Guid)Id);
				return;
			}

			// Written to the fields directly, bypassing the setters, so loading does not set the
			// local change flag.
			_categoryId = linkModel.CategoryId;
			_url = linkModel.Url;
		}

		protected override void SaveDataToDatabase(AppUser currentUser)
		{
			// Defaults to an edit action. It switches to a create action when no Id exists yet.
			string fmt = "Link '{0}' updated.";
			EnumAction action = EnumAction.ActEditLink;

			if (currentUser == null)
				throw new ArgumentNullException("currentUser");

			VersionCommitManager versionCommitManager = new VersionCommitManager(new DbVersionData());
			LinkVersioningCoordinator versionCoordinator = new LinkVersioningCoordinator(new BOLinks(), ItemData, new DbAuthorizationData(), versionCommitManager);

			// "as" gives null when no original model exists or it is not a LinkModel.
			LinkModel originalModel = _originalModel as LinkModel;
			if (Id == null)
			{
				fmt = "Link '{0}' created.";
				action = EnumAction.ActNewLink;
				Id = Guid.NewGuid();	
			}

			// Assignments are saved only for base-level changes. An edit that touches only the
			// category or URL skips this step.
			if (base.HasChanged)
			    SaveAssignments(currentUser);

			//actual save the item
			var result = versionCoordinator.SaveVersion(originalModel, this, currentUser.Mandator.Id, currentUser.UserId, false);

			if (result.Failure)
				throw new Exception("Error saving the version details for LinkModel. " + result.Error);

			// The action is logged only when the result value is true. A save that succeeds with
			// false writes no log entry.
			if (result.Value)
			{
					currentUser.LogAction(action, string.Format(fmt, Title), 0, Id);
			}
		}

		/// <summary>
		/// Validates this instance.
		/// </summary>
		public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
		{
			var validator = base.Validate(validationContext, currentUser).ToList();

			// Only proceed with validation if there are no base errors.
			if (validator.Any())
			{
				return validator;
			}

			// The URL is required and may be up to 512 characters long. A 512-character URL
			// passes; 513 characters fails.
			if (string.IsNullOrEmpty(Url))
			{
				validator.Add(InvalidResult("LinkNoEmptyUrl", "AdminTool.General.Caption.Title", currentUser));
			}
			else if (Url.Length > 512)
			{
				validator.Add(InvalidResult("LinkUrlTooLarge", "AdminTool.General.Caption.Title", currentUser));
			}

			return validator;
		}
    }

}
