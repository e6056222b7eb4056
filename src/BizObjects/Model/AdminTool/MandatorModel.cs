/*
 * Edits one mandator: its name, description, host, education provider, company id, certificate
 * password and file, logical deletion date, and three Azure settings. The core fields load from
 * the mandator row through BOMandator, and the password is decrypted with Cryptor. The Azure
 * values live in per-mandator entries of BOConfiguration. Saving either creates the mandator with
 * its environment and then looks up the new Id by name, or it updates the existing row. After that
 * it replaces or removes the certificate file and writes back only those Azure entries that differ
 * from what is stored. Every step after creation needs Id, so creation must succeed before those
 * steps run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Veldabex.BizObjects;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool;
using WELRODOR.Utils;
using CommonHelper = WELRODOR.Utils.CommonHelper;

namespace  Veldabex.BizObjects.Model.AdminTool;


[Serializable]
[System.Runtime.InteropServices.ComVisible(true)]
public class MandatorModel : AbstractModelBase<Guid>, IValidatableObject, ITitledModel
{
    /// <summary>
    /// Key under which a failed creation stores its return code in the thrown exception's Data.
    /// SaveDataToDatabase adds the code with the same literal.
    /// </summary>
    public const string CREATEMANDATORERRORCODE = "ErrorCode";

    #region Serialization fields

    private string _name;
    private string _description;
    private string _host;
    private string _educationProvider;
    private string _companyId;
    /// <summary>
    /// Held decrypted in memory, because LoadDataFromDatabase decrypts the stored value with
    /// Cryptor.
    /// </summary>
    private string _certificatePassword;
    private ModifiedData _modifiedData;
    private Guid? _azureSyncAppId;
    private Guid? _azureTenantId;
    private string _azureDomain;
    /// <summary>
    /// Path of an uploaded certificate waiting to replace the mandator's certificate file. Null
    /// leaves the file alone; see SaveDataToDatabase for the other cases.
    /// </summary>
    private string _certificateTempFileName;
    private DateTime? _logicallyDeletionDate;
    #endregion

    #region Properties

    public string Description
    {
        get { return _description; }
        set
        {
            if (_description != value)
            {
                _description = value;
                ChangeDetected();
            }
        }
    }


    [Required]
    public string Name
    {
        get { return _name; }
        set
        {
            if (_name != value)
            {
                _name = value;
                ChangeDetected();
            }
        }
    }


    public string Host
    {
        get { return _host; }
        set
        {
            if (_host != value)
            {
                _host = value;
                ChangeDetected();
            }
        }
    }

    public string CompanyId
    {
        get { return _companyId; }
        set
        {
            if (_companyId != value)
            {
                _companyId = value;
                ChangeDetected();
            }
        }
    }

    public string EducationProvider
    {
        get { return _educationProvider; }
        set
        {
            if (_educationProvider != value)
            {
                _educationProvider = value;
                ChangeDetected();
            }
        }
    }

    public string CertificatePassword
    {
        get { return _certificatePassword; }
        set
        {
            if (_certificatePassword != value)
            {
                _certificatePassword = value;
                ChangeDetected();
            }
        }
    }

    [NotViewEquatable]
    public ModifiedData ModifiedData
    {
        get { return _modifiedData; }
    }

    public string ModelTitle
    {
        get { return Name;  }
    }

    public string CertificateTempFileName
    {
        get { return _certificateTempFileName; }
        set
        {
            if (_certificateTempFileName != value)
            {
                _certificateTempFileName = value;
                ChangeDetected();
            }
        }
    }

    public DateTime? LogicallyDeletionDate
    {
        get { return _logicallyDeletionDate; }
        set
        {
            if (_logicallyDeletionDate != value)
            {
                _logicallyDeletionDate = value;
                ChangeDetected();
            }
        }
    }

    public Guid? AzureSyncAppId
    {
        get { return _azureSyncAppId;   }
        set
        {
            if ( _azureSyncAppId != value)
            {
                _azureSyncAppId = value;
                ChangeDetected();
            }
        }
    }

    public Guid? AzureTenantId
    {
        get { return _azureTenantId; }
        set
        {
            if (_azureTenantId != value)
            {
                _azureTenantId = value;
                ChangeDetected();
            }
        }
    }
    public string AzureDomain
    {
        get { return _azureDomain; }
        set
        {
            if (_azureDomain != value)
            {
                _azureDomain = value;
                ChangeDetected();
            }
        }
    }

    /// <summary>
    /// A plain auto-property, so setting it does not mark the model changed.
    /// </summary>
    [NotViewEquatable]
    public int TabIndex { get; set; } 
    #endregion

    #region Validation

    /// <summary>
    /// Needs Id to be set. The message texts come from the stored mandator loaded by that Id, and
    /// Id!.Value throws if Id is null.
    /// </summary>
    public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(ValidationContext validationContext)
    {
        List<System.ComponentModel.DataAnnotations.ValidationResult> result = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

        if (string.IsNullOrEmpty(Name))
        {
            Mandator m = BOMandator.GetMandator(this.Id!.Value);
            result.Add(new System.ComponentModel.DataAnnotations.ValidationResult(m.ResourceString("AdminTool.Mandator.Validation.Name.Mandatory"), new[] { m.ResourceString("AdminTool.General.Label.Name") }));
        }

        return result;
    }
    #endregion

    #region Model Load/Save
    protected override void LoadDataFromDatabase(AppUser currentUser)
    {

        // With no Id, or with no matching row, nothing is loaded and every field keeps its current
        // value.
        if (Id.HasValue)
        {
            DataRow dr = BOMandator.MandantInfo(Id.Value);
            if (dr != null)
            {
                _name = dr["name"].ToString();
                _description = dr["description"].ToString();
                _host = dr["host"].ToString();

                // Name, description and host use ToString, which turns a database null into an
                // empty string. These optional columns are assigned only when they are not null,
                // so their fields stay null instead.
                if (!dr.IsNull("educationProvider"))
                    _educationProvider = dr["educationProvider"].ToString();
                if (!dr.IsNull("companyId"))
                    _companyId = dr["companyId"].ToString();

                if (!dr.IsNull("logicallyDeletionDate"))
                    _logicallyDeletionDate = (DateTime)dr["logicallyDeletionDate"];

                if (!dr.IsNull("certificatePassword"))
                    _certificatePassword = Cryptor.Decrypt(dr["certificatePassword"].ToString());

                // The Azure settings are not part of the mandator row. They are read from
                // configuration, keyed by setting name and mandator Id.
                _azureSyncAppId = BOConfiguration.Instance.GetConfiguration("AzureSyncAppId", this.Id!.Value).GetGuidNullable();
                _azureTenantId = BOConfiguration.Instance.GetConfiguration("AzureTenantId", this.Id!.Value).GetGuidNullable();
                _azureDomain = BOConfiguration.Instance.GetConfiguration("AzureDomain", this.Id!.Value);

                _modifiedData = new ModifiedData(dr);
            }
        }
    }

    protected override void SaveDataToDatabase(AppUser currentUser)
    {
        if (!Id.HasValue)
        {
            // Creation returns 0 on success. Any other code aborts the save with an exception that
            // carries the code under CREATEMANDATORERRORCODE, so no certificate or Azure step
            // runs.
            int iRet = BOMandator.CreateMandatorWithEnvironment(Name, Description, Host, currentUser.UserId, EducationProvider, CompanyId, CertificatePassword, LogicallyDeletionDate);
            if (iRet == 0)
            {
                // The new Id is fetched by name, because every later step in this method needs
                // Id.Value.
                Id = BOMandator.MandantId(Name);
                currentUser.LogAction(EnumAction.ActNewMandator, $"Mandator '{Name}'", 0, Id);                
            }
            else
            {
                Exception exc = new Exception("Error creating mandator environment!");
                exc.Data.Add("ErrorCode", iRet);
                throw exc;
            }
        }
        else
        {
            // The mandator is fetched before the update, so the logged name is the stored one.
            Mandator m = BOMandator.GetMandator(Id.Value);

            if (BOMandator.Update(Id.Value, Description, Host, currentUser.UserId, EducationProvider, CompanyId, CertificatePassword, LogicallyDeletionDate))
            {
                currentUser.LogAction(EnumAction.ActEditMandator, $"Mandator '{m.Name}'", 0, Id);
            }
        }

        // Null skips certificate handling. An existing temp file replaces the current certificate
        // file, and the old file is deleted first because the two-argument File.Move does not
        // overwrite. An empty name instead deletes the current certificate file if one exists.
        if (CertificateTempFileName != null) 
        {
            Mandator m = BOMandator.GetMandator(Id.Value);
            if (!string.IsNullOrEmpty(CertificateTempFileName) && File.Exists(CertificateTempFileName))
            {
                if (File.Exists(m.ServiceSettings.CertificateFile))
                    File.Delete(m.ServiceSettings.CertificateFile);
                File.Move(CertificateTempFileName, m.ServiceSettings.CertificateFile);
                // Clearing the property goes through its setter, so the model is marked changed
                // again.
                CertificateTempFileName = null;
            }
            else if (CertificateTempFileName == "" && File.Exists(m.ServiceSettings.CertificateFile))
                    File.Delete(m.ServiceSettings.CertificateFile);
        }

        // Each Azure entry is written only when it differs from the stored value. A Guid?
        // comparison treats null and a value as different, so clearing a field is also saved.
        if (AzureSyncAppId != BOConfiguration.Instance.GetConfiguration("AzureSyncAppId", this.Id!.Value).GetGuidNullable())
        {
            BOConfiguration.Instance.SetConfiguration("AzureSyncAppId", AzureSyncAppId, this.Id!.Value);
        }

        if (AzureTenantId != BOConfiguration.Instance.GetConfiguration("AzureTenantId", this.Id!.Value).GetGuidNullable())
        {
            BOConfiguration.Instance.SetConfiguration("AzureTenantId", AzureTenantId, this.Id!.Value);
        }

        // String inequality is ordinal. Null and an empty string count as different, so switching
        // between them writes the entry.
        if (AzureDomain != BOConfiguration.Instance.GetConfiguration("AzureDomain", this.Id!.Value))
        {
            BOConfiguration.Instance.SetConfiguration("AzureDomain", AzureDomain, this.Id!.Value);
        }
    }
    #endregion
}
