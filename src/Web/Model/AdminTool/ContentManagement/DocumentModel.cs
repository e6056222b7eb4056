/*
 * Models a document item for the admin content tool on top of ItemModel. Every setter here flags a
 * local change only when the value differs, and HasChanged combines that flag with the base
 * class's own tracking. LoadDataFromDatabase fetches the stored document by Id, or by folder name
 * when there is no Id, and copies its fields in. SaveDataToDatabase gives a new document a Guid,
 * then saves contact info, versioned data through a DocumentVersioningCoordinator, catalog
 * availability, rating exclusions and, when base properties changed, assignments. It logs one
 * action if any of those steps reports a change.
 */
using Veldabex.BizObjects;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Utils;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using System;
using WELRODOR.Utils;
using Veldabex.BizObjects.DataAccess;
using System.IO;
using System.Data;
using Veldabex.BizObjects.Model;
using Veldabex.BizObjects.Versioning;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
  [Serializable]
  [System.Runtime.InteropServices.ComVisible(true)]
  public class DocumentModel : ItemModel, IContentVersionedModel
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DocumentModel));


    private string _href = string.Empty;
    /// <summary>
    /// Local dirty flag raised by ChangeDetected from this class's setters and cleared in
    /// ResetChanges; HasChanged ORs it with the base flag.
    /// </summary>
    private bool _hasChangedLocal = false;
    private string _emailAddresses = string.Empty;
    private string _folderName;
    private bool _readConfirmation = false;
    private bool _sendReadConfirmationMail;
    private int? _weight = null;

    private DateTime _importedDate;
    private int _importedByUserId;

    protected void ChangeDetected()
    {
      _hasChangedLocal = true;
    }

    public override void ResetChanges()
    {
      base.ResetChanges();
      // Cleared after the base reset so both parts of HasChanged start clean.
      _hasChangedLocal = false;
    }

    public override bool HasChanged
    {
      get { return base.HasChanged || _hasChangedLocal; }
    }

    [NotViewEquatable]
    public string FolderName
    {
      get { return _folderName; }
      set
      {
        // Assigning the value the property already holds does not flag a change, so HasChanged
        // stays false.
        if (_folderName != value)
        {
          ChangeDetected();
          _folderName = value;
        }
      }
    }

    public string Href
    {
      get { return _href; }
      set
      {
        if (_href != value)
        {
          ChangeDetected();
          _href = value;
        }
      }
    }

    public string EmailAddresses
    {
      get { return _emailAddresses; }
      set
      {
        if (_emailAddresses != value)
        {
          ChangeDetected();
          _emailAddresses = value;
        }
      }
    }

    public bool ReadConfirmation
    {
      get { return _readConfirmation; }
      set
      {
        if (_readConfirmation != value)
        {
          ChangeDetected();
          _readConfirmation = value;
        }
      }
    }

    public bool SendReadConfirmationMail
    {
      get { return _sendReadConfirmationMail; }
      set
      {
        if (_sendReadConfirmationMail != value)
        {
          ChangeDetected();
          _sendReadConfirmationMail = value;
        }
      }
    }

    [NotViewEquatable]
    public int? Weight
    {
      get { return _weight; }
      set
      {
        if (_weight != value)
        {
          ChangeDetected();
          _weight = value;
        }
      }
    }

    [NotViewEquatable]
    public DateTime ImportedDate
    {
      get { return _importedDate; }
      set
      {
        if (_importedDate != value)
        {
          ChangeDetected();
          _importedDate = value;
        }
      }
    }

    [NotViewEquatable]
    public int ImportedByUserId
    {
      get { return _importedByUserId; }
      set
      {
        if (_importedByUserId != value)
        {
          ChangeDetected();
          _importedByUserId = value;
        }
      }
    }

    public DocumentModel() : base()
    {
      ItemType = ItemType.Document;
    }

    public DocumentModel(int version)
      : base(version)
    {
      ItemType = ItemType.Document;
    }

    protected override void LoadDataFromDatabase(AppUser currentUser)
    {
      // A lookup needs either an Id or a folder name; with neither, the fields are left untouched.
      if (!Id.HasValue && string.IsNullOrEmpty(FolderName))
      {
        Log.Error("LoadDataFromDatabase() called when Id and FolderName are null");
        return;
      }

      IDocumentData bo = new BODocuments();
      DocumentModel model = null;
      if (!Id.HasValue && !string.IsNullOrEmpty(FolderName))
      {
        // Folder-name lookup; when it finds nothing the method returns without the error log
        // below.
        model = bo.GetDocument(FolderName, currentUser.Mandator.Id, currentUser.UserId);
        if (model == null)
        {
          return;
        }

        // The found Id is copied onto this model so the base load and later saves use it.
        Id = model.Id;
      }
      else if (Id.HasValue)
      {
        // When an Id exists the folder name is not used and the model's Version is requested.
        model = bo.GetDocument(Id, null, currentUser.MandantId, currentUser.UserId, Version);
      }

      if (model == null)
      {
        Log.ErrorFormat("Failed to retrieve Document for Id '{0}' and FolderName '{1}' when calling LoadFromDatabase.", Id, FolderName);
        return;
      }

      // The base load runs only once a document was found, and after Id may have been filled from
      // the folder lookup.
      base.LoadDataFromDatabase(currentUser);

      // Backing fields are written directly, so loading does not call ChangeDetected.
      _folderName = model.FolderName;
      _href = model.Href;
      _weight = model.Weight;
      _importedDate = model.ImportedDate;
      _importedByUserId = model.ImportedByUserId;
      _readConfirmation = model.ReadConfirmation;
      _emailAddresses = model.EmailAddresses;
      _sendReadConfirmationMail = model.SendReadConfirmationMail;
    }

    protected override void SaveDataToDatabase(AppUser currentUser)
    {
      string messageFormatString = "Document '{0}' updated.";
      EnumAction eventCode = EnumAction.ActEditDocument;

      if (!Id.HasValue)
      {
        messageFormatString = "Document '{0}' created.";
        eventCode = EnumAction.ActImportDocument;
        // A new Guid is assigned before any write, so every following step and the action log
        // share the same Id.
        Id = Guid.NewGuid();
      }

      if (currentUser == null)
      {
        throw new ArgumentNullException("currentUser");
      }

      var originalModel = _originalModel as DocumentModel;
      // Each step is ORed into hasChanged with |=, which still runs the step when an earlier one
      // already reported a change.
      bool hasChanged = SaveContactInfo(currentUser.MandantId);

      // The mandator's documents folder, with forward slashes turned into backslashes, is joined
      // with FolderName. parentFolder is the last segment of the folder returned for Guid.Empty.
      string fullPath = Path.Combine(BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Documents, currentUser.MandantId).Replace("/", "\\"), FolderName);
      string parentFolder = new DirectoryInfo(BOLibrary.GetMaterialFolderAsUnc(BOLibrary.LibraryType.Documents, Guid.Empty)).Name;

      var versioningCoordinator = new DocumentVersioningCoordinator(
            new BODocuments(), ItemData, new BOItemContents(), new BORecertificationExcludedTargetGroups(),
            new DbAuthorizationData(), new VersionCommitManager(new DbVersionData()),
            fullPath, parentFolder);
      Result<bool> modelVersionChanged = versioningCoordinator.SaveVersion(
        originalModel, this, currentUser.Mandator.Id, currentUser.UserId, false);
      // A failed version save is logged and raised as an exception, so the remaining saves and the
      // action log are skipped.
      if (modelVersionChanged.Failure)
      {
        Log.Error(modelVersionChanged.Error);
        throw new Exception("Error saving the version details for DocumentModel");
      }
      hasChanged |= modelVersionChanged.Value;

      hasChanged |= SaveEduCatalogAvailableForTargetGroupsAndOrgUnits();
      hasChanged |= SaveExcludedRatingCategories();
      // Assignments are saved only when base-tracked properties changed; a change to a property of
      // this class alone does not trigger it.
      if (base.HasChanged)
      {
        hasChanged |= SaveAssignments(currentUser);
      }

      if (hasChanged)
        AppUser.LogAction(CommonHelper.GetGuid(currentUser.MandantId), currentUser.UserId, eventCode, string.Format(messageFormatString, Title), 0, Id.Value);
    }

    public ItemContent PrepareItemContent(Guid mandatorId, string contentTypeFolder)
    {
      // Both a non-null Id and a non-empty FolderName are required. The result is a new
      // ItemContent that this method does not save.
      if (!Id.HasValue)
      {
        throw new ApplicationException("Item content cannot be prepared for a document with no Id.");
      }
      else if (string.IsNullOrEmpty(FolderName))
      {
        throw new ApplicationException("Item content cannot be prepared for a document with a null or empty folder name.");
      }
      return new ItemContent
      {
        ItemId = Id.Value,
        MandatorId = mandatorId,
        Name = FolderName,
        ContentTypeFolder = contentTypeFolder
      };
    }
  }
}
