/*
 * Loads, edits and saves one mail template: its main row, recipient settings, sensitivity header
 * and per-language texts, read through BOMailTemplates and mandator resource strings. Each setter
 * calls ChangeDetected only when the new value differs, and HasChanged also compares the language
 * dictionary by value, because edits to its entries pass through no setter. Loading needs Id set.
 * Saving creates a variant first when Id is null, then updates the main data, writes or removes
 * custom texts for each mandator language, writes all recipient settings, and for
 * organisation-unit variants stores the assigned org units.
 */
using System;
using System.Collections.Generic;
using Veldabex.Core.Enums;
using WELRODOR.Utils;
using Veldabex.Web.Model.AdminTool;

using MailTemplate = Veldabex.Core.Enums.MailTemplate;
using Veldabex.Web.Model;
using System.Data;
using Veldabex.BizObjects.Mail;
using MessageHeader = Veldabex.BizObjects.Mail.MessageHeader;

namespace Veldabex.BizObjects.Model.AdminTool
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class MailTemplateModel : AbstractModelBase<Guid>
	{
		/// <summary>
		/// Used only when saving with no Id: ParentId.Value names the template the new variant is
		/// created from, so it must hold a value then.
		/// </summary>
		private Guid? _parentId;
		private string _codeKey;
		private BOMailTemplates.isSysMessage _isSysMessage;
		private Guid? _variantId;
		private MailTemplateVariantType? _varianttype;
		private MessageHeader.MessageSensitivityLevel _sensitivityLevel;
		/// <summary>
		/// Starts empty; load replaces it and save writes it back only for organisation-unit
		/// variants.
		/// </summary>
		private List<Guid> _variantOrgUnits = new List<Guid>();
		private int _categoryId;
		private bool _isActivated;
		private int _languageId;

		private bool _supportsRecipientAssignment;
		private bool _isMessageForAffectedUser;
		private MailRecipientType _affectedUserReceive;
		private MailRecipientType _currentUserReceive;
		private MailRecipientType _specificUsersReceive;
		/// <summary>
		/// Nullable like _roleId; save sends 0 for either when it is null.
		/// </summary>
		private int? _specificUsersGroupId;
		private MailRecipientType _notificationMailAddressesReceive;
		/// <summary>
		/// Stays null when the column is NULL, because load tests for that instead of calling
		/// ToString.
		/// </summary>
		private string _notificationMailAddresses;
		private MailRecipientType _roleReceive;
		private int? _roleId;
		private MailRecipientType _organisationRolesReceive;
		private MailRecipientType _targeGroupManagersReceive;
		private MailRecipientType _usersByItemReceive;
		private MailRecipientType _trainingNotificationAddressesReceive;
		private MailRecipientType _documentNotificationAddressesReceive;
		private MailRecipientType _trainersReceive;
		private MailRecipientType _trainersBossesReceive;
		private MailRecipientType _usersBySelfRegistrationLinkReceive;
		private MailRecipientType _trainingOrganizerReceive;
		private MailRecipientType _trainingLocation;
		private MailRecipientType _hotelReceive;
		private MailRecipientType _organisationUnitManagersReceive;
		private MailRecipientType _organisationUnitDelegatesReceive;
		/// <summary>
		/// For a variant, load takes the resource keys of its texts from this code key, and save
		/// compares Codekey against it plus a suffix.
		/// </summary>
		private string _parentCodekey;

		private Core.Enums.MailTemplate.MailTemplateSenderType _senderType;
		private Core.Enums.MailTemplate.MailTemplateSignatureType _signatureType;
		/// <summary>
		/// Keyed by language id. Load fills an entry for each mandator language and save reads one
		/// for each, so a language added to the mandator between the two makes save throw
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<int, LanguageDependentData> _languageDependentData = new Dictionary<int, LanguageDependentData>();
		private MailRecipientType _groupMailboxReceive;

		#region Properties
		public Guid? ParentId
		{
			get { return _parentId; }
			set
			{
				// The != on Guid? is lifted: null against a value counts as a change, two nulls do
				// not.
				if (value != _parentId)
				{
					this._parentId = value;
					ChangeDetected();
				}
			}
		}

		public string Codekey
		{
			get { return _codeKey; }
			set
			{
				if (value != _codeKey)
				{
					_codeKey = value;
					ChangeDetected();
				}
			}
		}

		public BOMailTemplates.isSysMessage IsSysMessage
		{
			get { return _isSysMessage; }
			set
			{
				if (value != _isSysMessage)
				{
					_isSysMessage = value;
					ChangeDetected();
				}
			}
		}

		public Guid? VariantId
		{
			get { return _variantId; }
			set
			{
				if (value != _variantId)
				{
					_variantId = value;
					ChangeDetected();
				}
			}
		}

		public MailTemplateVariantType? VariantType
		{
			get { return _varianttype;}
			set
			{
				// Null when the row has no variant type; load reads .Value whenever VariantId is
				// set, and save whenever Id is null.
				if (value != _varianttype)
				{
					_varianttype = value;
					ChangeDetected();
				}
			}
		}

		public MessageHeader.MessageSensitivityLevel SensitivityLevel
		{
			get { return _sensitivityLevel;}
			set
			{
				if (value != _sensitivityLevel)
				{
					_sensitivityLevel = value;
					ChangeDetected();
				}
			}
		}

		public List<Guid> VariantOrgUnits
		{
			get { return _variantOrgUnits; }
			set
			{
				// Compares references: a new list with equal contents still counts as a change,
				// while Add or Remove on the current list calls no setter and so no
				// ChangeDetected.
				if (value != _variantOrgUnits)
				{
					_variantOrgUnits = value;
					ChangeDetected();
				}
			}
		}

		public int CategoryId
		{
			get { return _categoryId; }
			set
			{
				if (value != _categoryId)
				{
					_categoryId = value;
					ChangeDetected();
				}
			}
		}

		public bool IsActivated
		{
			get { return _isActivated; }
			set
			{
				if (value != _isActivated)
				{
					_isActivated = value;
					ChangeDetected();
				}
			}
		}

		public int LanguageId
		{
			get { return _languageId; }
			set
			{
				if (value != _languageId)
				{
					_languageId = value;
					ChangeDetected();
				}
			}
		}

		public bool SupportsRecipientAssignment
		{
			get { return _supportsRecipientAssignment; }
			set
			{
				if (value != _supportsRecipientAssignment)
				{
					_supportsRecipientAssignment = value;
					ChangeDetected();
				}
			}
		}

		public bool IsMessageForAffectedUser
		{
			get { return _isMessageForAffectedUser; }
			set
			{
				if (value != _isMessageForAffectedUser)
				{
					_isMessageForAffectedUser = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType AffectedUserReceive
		{
			get { return _affectedUserReceive;}
			set
			{
				if (value != _affectedUserReceive)
				{
					_affectedUserReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType CurrentUserReceive
		{
			get { return _currentUserReceive; }
			set
			{
				if (value != _currentUserReceive)
				{
					_currentUserReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType SpecificUsersReceive
		{
			get { return _specificUsersReceive;}
			set
			{
				if (value != _specificUsersReceive)
				{
					_specificUsersReceive = value;
					ChangeDetected();
				}
			}
		}

		public int? SpecificUsersGroupId
		{
			get { return _specificUsersGroupId; }
			set
			{
				if (value != _specificUsersGroupId)
				{
					_specificUsersGroupId = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType NotificationmailAddressesReceive
		{
			get { return _notificationMailAddressesReceive; }
			set
			{
				if (value != _notificationMailAddressesReceive)
				{
					_notificationMailAddressesReceive = value;
					ChangeDetected();
				}
			}
		}

		public string NotificationMailAddresses
		{
			get { return _notificationMailAddresses; }
			set
			{
				if (value != _notificationMailAddresses)
				{
					_notificationMailAddresses = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType RoleReceive
		{
			get { return _roleReceive;}
			set
			{
				if (value != _roleReceive)
				{
					_roleReceive = value;
					ChangeDetected();
				}
			}
		}

		public int? RoleId
		{
			get { return _roleId;}
			set
			{
				if (value != _roleId)
				{
					_roleId = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType OrganisationRoleReceive
		{
			get { return _organisationRolesReceive; }
			set
			{
				if (value != _organisationRolesReceive)
				{
					_organisationRolesReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType TargetGroupManagersReceive
		{
			get { return _targeGroupManagersReceive; }
			set
			{
				if (value != _targeGroupManagersReceive)
				{
					_targeGroupManagersReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType UsersByItemReceive
		{
			get { return _usersByItemReceive; }
			set
			{
				if (value != _usersByItemReceive)
				{
					_usersByItemReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType TrainingNotificationAddressesReceive
		{
			get { return _trainingNotificationAddressesReceive; }
			set
			{
				if (value != _trainingNotificationAddressesReceive)
				{
					_trainingNotificationAddressesReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType DocumentNotificationAddressesReceive
		{
			get { return _documentNotificationAddressesReceive; }
			set
			{
				if (value != _documentNotificationAddressesReceive)
				{
					_documentNotificationAddressesReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType TrainersReceive
		{
			get { return _trainersReceive; }
			set
			{
				if (value != _trainersReceive)
				{
					_trainersReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType TrainersBossesReceive
		{
			get { return _trainersBossesReceive;}
			set
			{
				if (value != _trainersBossesReceive)
				{
					_trainersBossesReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType UsersBySelfRegistrationLinkReceive
		{
			get { return _usersBySelfRegistrationLinkReceive;}
			set
			{
				if (value != _usersBySelfRegistrationLinkReceive)
				{
					_usersBySelfRegistrationLinkReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType TrainingOrganizerReceive
		{
			get { return _trainingOrganizerReceive; }
			set
			{
				if (value != _trainingOrganizerReceive)
				{
					_trainingOrganizerReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType TrainingLocation
		{
			get { return _trainingLocation; }
			set
			{
				if (value != _trainingLocation)
				{
					_trainingLocation = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType HotelReceive
		{
			get { return _hotelReceive; }
			set
			{
				if (value != _hotelReceive)
				{
					_hotelReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType OrganisationUnitManagersReceive
		{
			get { return _organisationUnitManagersReceive; }
			set
			{
				if (value != _organisationUnitManagersReceive)
				{
					_organisationUnitManagersReceive = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType OrganisationUnitDelegatesReceive
		{
			get { return _organisationUnitDelegatesReceive; }
			set
			{
				if (value != _organisationUnitDelegatesReceive)
				{
					_organisationUnitDelegatesReceive = value;
					ChangeDetected();
				}
			}
		}

		public string ParentCodekey
		{
			get { return _parentCodekey; }
			set
			{
				if (value != _parentCodekey)
				{
					_parentCodekey = value;
					ChangeDetected();
				}
			}
		}

		public Dictionary<int, LanguageDependentData> LanguageDependentData
		{
			get { return _languageDependentData; }
			set
			{
				// Reference comparison as for VariantOrgUnits; HasChanged covers in-place edits by
				// comparing contents with the original model.
				if (value != _languageDependentData)
				{
					_languageDependentData = value;
					ChangeDetected();
				}
			}
		}

		public MailTemplate.MailTemplateSenderType SenderType
		{
			get { return _senderType; }
			set
			{
				if (value != _senderType)
				{
					_senderType = value;
					ChangeDetected();
				}
			}
		}

		public MailTemplate.MailTemplateSignatureType SignatureType
		{
			get { return _signatureType; }
			set
			{
				if (value != _signatureType)
				{
					_signatureType = value;
					ChangeDetected();
				}
			}
		}

		public MailRecipientType GroupMailboxReceive
		{
			get { return _groupMailboxReceive; }
			set
			{
				if (value != _groupMailboxReceive)
				{
					_groupMailboxReceive = value;
					ChangeDetected();
				}
			}
		}

		/// <summary>
		/// Base tracking misses edits inside the dictionary entries, so the language data is
		/// compared by value with the original. The double cast through object reinterprets
		/// _originalModel, which must be a MailTemplateModel or the cast throws
		/// InvalidCastException.
		/// </summary>
		public override bool HasChanged
		{
			get
			{
				return base.HasChanged || !ValueEquality.AreDictionariesEqual(((MailTemplateModel)(object)_originalModel).LanguageDependentData, LanguageDependentData);
			}
		}
		#endregion


		#region AbstractModelBase overrides

		/// <summary>
		/// Assigns through the public setters, so every value that differs from the current one
		/// calls ChangeDetected during the load. Id.Value means Id must already be set.
		/// </summary>
		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
			// Load mail template main data
			var templateId = Id.Value;
			var template = BOMailTemplates.GetTemplate(templateId);

			Codekey = template[BOMailTemplates.Columns.Codekey].ToString();
			IsSysMessage = (BOMailTemplates.isSysMessage)CommonHelper.GetInt(template[BOMailTemplates.Columns.IsSysMessage], 0);
			// The one-argument GetInt returns a nullable int, and the cast keeps it nullable, so
			// that result carries over into VariantType.
			VariantType = (MailTemplateVariantType?)CommonHelper.GetInt(template[BOMailTemplates.Columns.VariantType]);
			VariantId = CommonHelper.GetGuidNullable(template[BOMailTemplates.Columns.VariantId]);
			// A NULL column yields DBNull, whose ToString is an empty string, so ParentCodekey is
			// empty rather than null for such rows.
			ParentCodekey = template[BOMailTemplates.Columns.ParentCodekey].ToString();

			CategoryId = CommonHelper.GetInt(template["category_id"], 0);
			IsActivated = CommonHelper.GetBool(template["activated"], false);

			// Convert.ToBoolean throws InvalidCastException on DBNull, so unlike the GetBool reads
			// these two columns must hold values.
			SupportsRecipientAssignment = Convert.ToBoolean(template["supportsRecipientAssignment"]);
			IsMessageForAffectedUser = Convert.ToBoolean(template["isMessageForEffectedUser"]);

			CurrentUserReceive = (MailRecipientType)CommonHelper.GetInt(template["currentUserReceive"], 0);
			// Column names here differ in spelling from the properties, e.g. effectedUserReceive
			// and trainerBossesReceive; the strings must match the columns read, not the property
			// names.
			AffectedUserReceive = (MailRecipientType)CommonHelper.GetInt(template["effectedUserReceive"], 0);
			SpecificUsersReceive = (MailRecipientType)CommonHelper.GetInt(template["specificUsersReceive"], 0);
			SpecificUsersGroupId = CommonHelper.GetInt(template["specificUsersGroup_id"]);
			NotificationmailAddressesReceive = (MailRecipientType)CommonHelper.GetInt(template["notificationMailAddressesReceive"], 0);
			NotificationMailAddresses = template.IsNull("notificationMailAddresses") ? null : template["notificationMailAddresses"].ToString();
			RoleReceive = (MailRecipientType)CommonHelper.GetInt(template["roleReceive"], 0);
			RoleId = CommonHelper.GetInt(template["role_id"]);
			OrganisationRoleReceive = (MailRecipientType)CommonHelper.GetInt(template["organisationRolesReceive"], 0);
			TargetGroupManagersReceive = (MailRecipientType)CommonHelper.GetInt(template["targetGroupManagersReceive"], 0);
			UsersByItemReceive = (MailRecipientType)CommonHelper.GetInt(template["usersByItemReceive"], 0);
			UsersBySelfRegistrationLinkReceive = (MailRecipientType) CommonHelper.GetInt(template["usersBySelfRegistrationLinkReceive"], 0);

			TrainingNotificationAddressesReceive = (MailRecipientType)CommonHelper.GetInt(template["trainingNotificationAddressesReceive"], 0);
			DocumentNotificationAddressesReceive = (MailRecipientType)CommonHelper.GetInt(template["documentNotificationAddressesReceive"], 0);
			TrainersReceive = (MailRecipientType)CommonHelper.GetInt(template["trainersReceive"], 0);
			TrainersBossesReceive = (MailRecipientType)CommonHelper.GetInt(template["trainerBossesReceive"], 0);
			TrainingOrganizerReceive = (MailRecipientType)CommonHelper.GetInt(template["trainingOrganizerReceive"], 0);
			TrainingLocation = (Veldabex.Core.Enums.MailRecipientType)WELRODOR.Utils.CommonHelper.GetInt(template["trainingLocation"], 0);
			HotelReceive = (Veldabex.Core.Enums.MailRecipientType)WELRODOR.Utils.CommonHelper.GetInt(template["hotelReceive"], 0);

			OrganisationUnitManagersReceive = (MailRecipientType)CommonHelper.GetInt(template["organisationUnitManagersReceive"], 0);
			OrganisationUnitDelegatesReceive = (MailRecipientType)CommonHelper.GetInt(template["organisationUnitDelegatesReceive"], 0);

			SenderType = (Veldabex.Core.Enums.MailTemplate.MailTemplateSenderType)WELRODOR.Utils.CommonHelper.GetInt(template["senderType"], 0);
			SignatureType = (Veldabex.Core.Enums.MailTemplate.MailTemplateSignatureType)WELRODOR.Utils.CommonHelper.GetInt(template["signatureType"], 0);
			GroupMailboxReceive = (Veldabex.Core.Enums.MailRecipientType)WELRODOR.Utils.CommonHelper.GetInt(template["groupMailboxReceive"], 0);

			//The header is null after the DB upgrade, we can set the value as a default to mandator settings, however to avoid 
			// unwanted page save side effexts (messages for open templates, remain the default, only load the template after system is generated)
			MessageHeader.MessageSensitivityLevel sensLvl = MessageHeader.MessageSensitivityLevel.Normal;
			// A NULL header falls back to the sensitivity from the current user's admin-tool mail
			// template defaults; otherwise the stored integer is cast straight to the enum, which
			// does not check that it names a defined member.
			if (template["messageSensitivityHeader"] == DBNull.Value)
			{
				sensLvl = currentUser.VeldabexSettings.AdminTool.DefaultValues.MailTemplates.GetMailHeaderSensitivity();
			}
			else
			{
				sensLvl = (MessageHeader.MessageSensitivityLevel)Convert.ToInt32(template["messageSensitivityHeader"]);
			}
			SensitivityLevel = sensLvl;

			//Load texts
			string parentCodekey = VariantId.HasValue ? ParentCodekey : Codekey;
			// VariantType.Value is read whenever VariantId is set, so a variant row without a
			// variant type throws InvalidOperationException here.
			if (VariantId.HasValue && VariantType.Value == MailTemplateVariantType.OrganisationUnit)
			{
				//After the fusion with the variant introduction, some org unit texts may still exist in other languages, use these variants
				//for these languages
				DataRow variantTemplate = BOMailTemplates.GetTemplate(currentUser.MandantId, ParentCodekey);
				if (variantTemplate != null && !variantTemplate.IsNull(BOMailTemplates.Columns.VariantId))
				{
					parentCodekey = variantTemplate[BOMailTemplates.Columns.ParentCodekey].ToString();
				}
			}
			// Custom contents are looked up by the template's own Codekey, not parentCodekey, so
			// they belong to this template or variant alone.
			List<BOMailTemplates.MailTemplateContents> langVars = BOMailTemplates.GetTemplateAllLanguagesContents(currentUser.MandantId, Codekey);
			foreach(int langId in currentUser.Mandator.Languages)
			{
				LanguageDependentData data = new LanguageDependentData();
				// Resource keys follow MailTemplate.<code key>.<part>; with parentCodekey Welcome
				// the subject key becomes MailTemplate.Welcome.Subject.
				data.Name = currentUser.Mandator.ResourceString(langId, "MailTemplate." + parentCodekey + ".Name");
				data.Description = currentUser.Mandator.ResourceString(langId, "MailTemplate." + parentCodekey + ".Description");
				// Subject and SubjectLangSet both start as the resource text; only Subject is
				// replaced below, so SubjectLangSet keeps the standard text beside any custom one.
				// Body works the same way.
				data.Subject = data.SubjectLangSet = currentUser.Mandator.ResourceString(langId, "MailTemplate." + parentCodekey + ".Subject");
				data.Body = data.BodyLangSet = currentUser.Mandator.ResourceString(langId, "MailTemplate." + parentCodekey + ".Body");

				//Result Contents
				BOMailTemplates.MailTemplateContents contentsForLang = langVars.Find(delegate(BOMailTemplates.MailTemplateContents content) { return content.LanguageId == langId; });
				if(contentsForLang != null)
				{
					// The flag is set even when both custom parts are empty; each empty part keeps
					// its resource text. Example: an empty custom subject and body Hi give the
					// resource subject with body Hi.
					data.HasCustomContents = true;
					if (!string.IsNullOrEmpty(contentsForLang.Subject))
						data.Subject = contentsForLang.Subject;
					if(!string.IsNullOrEmpty(contentsForLang.Body))
						data.Body = contentsForLang.Body;
				}

				// The indexer overwrites any earlier entry for this language, so reloading
				// replaces entries instead of adding duplicates.
				LanguageDependentData[langId] = data;
			}

			// VariantId.Value is needed here; an organisation-unit variant type without a variant
			// id throws InvalidOperationException.
			if (VariantType.HasValue && VariantType == MailTemplateVariantType.OrganisationUnit)
			{
				VariantOrgUnits = BOMailTemplates.GetTemplateAssignedOrgUnits(VariantId.Value);
			}
		}

		/// <summary>
		/// Order matters: the variant is created first so that Id and VariantId exist before the
		/// main data and org units are written.
		/// </summary>
		protected override void SaveDataToDatabase(AppUser currentUser)
		{
			// Save mail template main data
			// (Must check if template already exists or must generaten an bind a variant)
			if (Id == null)
			{
				Guid id = BOMailTemplates.CreateVariantTemplate(currentUser, ParentId.Value, VariantType.Value);

				// Id is set at once so the Update below and any later save refer to the new row.
				Id = id;
				var variantTemplate = BOMailTemplates.GetTemplate(id);
				// The variant id is read back from the created row, since CreateVariantTemplate
				// returns only the template id; the org unit save at the end needs it.
				VariantId = CommonHelper.GetGuid(variantTemplate[BOMailTemplates.Columns.VariantId]);

				// If the user has change the CodeKey we must save it
				if (Codekey != (ParentCodekey + "." + currentUser.ResourceString("OU.VariantCodeKeyTemplate")))
				{
					// Runs only when Codekey differs from the default variant key, parent code key
					// plus a dot plus the OU.VariantCodeKeyTemplate resource; e.g. parent Welcome
					// and resource OU give Welcome.OU, and keeping that key skips this call.
					BOMailTemplates.Update((Guid)Id, Codekey, CategoryId, IsActivated, currentUser.UserId, SensitivityLevel);
				}
			}
			else
			{
				// An existing template has its main data rewritten on each save, whether or not
				// those values changed.
				BOMailTemplates.Update((Guid)Id, Codekey, CategoryId, IsActivated, currentUser.UserId, SensitivityLevel);
			}

			//Save texts
			foreach(int langId in currentUser.Mandator.Languages)
			{
				// Throws KeyNotFoundException if the dictionary lacks a mandator language, e.g.
				// one added after load.
				LanguageDependentData data = LanguageDependentData[langId];
				// The flag alone decides: clearing HasCustomContents deletes this language's
				// custom subject and body on save, and setting it stores Subject and Body even
				// when they equal the resource texts.
				if(data.HasCustomContents)
				{
					BOMailTemplates.UpdateContents(currentUser.Mandator.Id, Codekey, langId, data.Subject, data.Body,
						currentUser.UserId);
				}
				else //Remove custom contents
				{
					BOMailTemplates.RemoveContents(currentUser.Mandator.Id, Codekey, langId, currentUser.UserId);
				}
			}

			// Save recipients
			BOMailTemplates.UpdateRecipients(currentUser.Mandator.Id, Codekey, (short)this.CurrentUserReceive, (short)this.AffectedUserReceive,
				(short)this.SpecificUsersReceive, SpecificUsersGroupId.GetValueOrDefault(),
				(short)this.NotificationmailAddressesReceive, NotificationMailAddresses,
				(short)this.RoleReceive, RoleId.GetValueOrDefault(),
				(short) this.TargetGroupManagersReceive,
				(short) this.UsersByItemReceive, (short) this.UsersBySelfRegistrationLinkReceive,
				(short)TrainingNotificationAddressesReceive, (short)DocumentNotificationAddressesReceive, (short)TrainersReceive,
				(short)TrainersBossesReceive, (short)TrainingOrganizerReceive, (short)TrainingLocation, (short)HotelReceive,
				(short)this.OrganisationRoleReceive, (short)this.OrganisationUnitManagersReceive, (short)OrganisationUnitDelegatesReceive,
				(short)SenderType, (short)SignatureType, (short)GroupMailboxReceive);

			// Org units are saved only for organisation-unit variants and need VariantId, which a
			// new variant receives during creation above.
			if(VariantType.HasValue && VariantType == MailTemplateVariantType.OrganisationUnit)
			{
				BOMailTemplates.UpdateOrgUnitsForOrgUnitVariant(VariantId.Value, VariantOrgUnits);
			}
		}

		#endregion
	}
}
