/*
 * Edits one scheduled job record: its name, description, enabled flag, type, image and type names,
 * parameters, repeat rules, and warning and error time spans. Each settable property marks the
 * model changed only when the new value differs, which feeds the base class change tracking.
 * Loading reads the job row through BOJobs and keeps its modification data. Saving inserts a new
 * job when no Id is set, or updates the existing one, and then logs an action for the user.
 * Validate takes the mandator, and it returns resource strings in the language captured at load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Model.AdminTool;

[Serializable]
[System.Runtime.InteropServices.ComVisible(true)]
public class JobModel : AbstractModelBase<Guid>, ITitledModel
{
    #region Serialization fields

    private Guid _mandator_id = System.Guid.Empty;
    /// <summary>
    /// Language for validation messages. It holds this default until LoadDataFromDatabase replaces
    /// it with the user's language.
    /// </summary>
    private int _language_id = 1031;


    private string _name;
    private string _description;
    private bool _enabled;
    private BOJobs.JobType _jobType;
    private string _imageName;
    private string _typeName;
    private string _parameters;
    private BOJobs.RepeatType _repeatType;
    /// <summary>
    /// These nullable fields match nullable columns. They stay null when the column is null in the
    /// loaded row.
    /// </summary>
    private int? _repeatSeconds;
    private int? _repeatDayOfMonth;
    private TimeSpan? _repeatTime;
    private int? _warningTimeSpan;
    private int? _errorTimeSpan;
    /// <summary>
    /// Set only when a row is loaded. It has no setter, so it stays null for a job that was never
    /// stored.
    /// </summary>
    private ModifiedData _modifiedData;

    #endregion

    #region Properties

    [Required]
    public string Name
    {
        get { return _name; }
        set
        {
            // Comparing first means that assigning an unchanged value does not flag the model as
            // dirty. Each settable property below follows this pattern.
            if (_name != value)
            {
                _name = value;
                ChangeDetected();
            }
        }
    }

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

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            if (_enabled != value)
            {
                _enabled = value;
                ChangeDetected();
            }
        }
    }

    public BOJobs.JobType JobType
    {
        get { return _jobType; }
        set
        {
            if (_jobType != value)
            {
                _jobType = value;
                ChangeDetected();
            }
        }
    }

    public BOJobs.RepeatType RepeatType
    {
        get { return _repeatType; }
        set
        {
            if (_repeatType != value)
            {
                _repeatType = value;
                ChangeDetected();
            }
        }
    }

    public string ImageName
    {
        get { return _imageName; }
        set
        {
            if (_imageName != value)
            {
                _imageName = value;
                ChangeDetected();
            }
        }
    }

    public string TypeName
    {
        get { return _typeName; }
        set
        {
            if (_typeName != value)
            {
                _typeName = value;
                ChangeDetected();
            }
        }
    }

    public string Parameters
    {
        get { return _parameters; }
        set
        {
            if (_parameters != value)
            {
                _parameters = value;
                ChangeDetected();
            }
        }
    }


    public int? RepeatSeconds
    {
        get { return _repeatSeconds; }
        set
        {
            // This is a lifted comparison. A change from null to 30, or from 30 to null, counts as
            // a change; null to null does not.
            if (_repeatSeconds != value)
            {
                _repeatSeconds = value;
                ChangeDetected();
            }
        }
    }

    public int? RepeatDayOfMonth
    {
        get { return _repeatDayOfMonth; }
        set
        {
            if (_repeatDayOfMonth != value)
            {
                _repeatDayOfMonth = value;
                ChangeDetected();
            }
        }
    }

    public TimeSpan? RepeatTime
    {
        get { return _repeatTime; }
        set
        {
            if (_repeatTime != value)
            {
                _repeatTime = value;
                ChangeDetected();
            }
        }
    }

    public int? WarningTimeSpan
    {
        get { return _warningTimeSpan; }
        set
        {
            if (_warningTimeSpan != value)
            {
                _warningTimeSpan = value;
                ChangeDetected();
            }
        }
    }

    public int? ErrorTimeSpan
    {
        get { return _errorTimeSpan; }
        set
        {
            if (_errorTimeSpan != value)
            {
                _errorTimeSpan = value;
                ChangeDetected();
            }
        }
    }

    [NotViewEquatable]
    public ModifiedData ModifiedData
    {
        get { return _modifiedData; }
    }

    /// <summary>
    /// The title is the job name, so it is null or empty whenever Name is.
    /// </summary>
    public string ModelTitle
    {
        get { return Name;  }
    }

    #endregion
    
    #region Validation

    public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
    {
        List<System.ComponentModel.DataAnnotations.ValidationResult> result = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
        
        // The name is also checked here. The message uses the job's language, and the second
        // argument carries the localized field label rather than the property name.
        if (string.IsNullOrEmpty(Name))
        {
            result.Add(new System.ComponentModel.DataAnnotations.ValidationResult(mandator.ResourceString(_language_id, "AdminTool.Mandator.Validation.Name.Mandatory"), new[] { mandator.ResourceString(_language_id, "AdminTool.General.Label.Name") }));
        }

        // Only negative spans are rejected. For example, -5 fails, while 0 and null both pass.
        // ErrorTimeSpan below follows the same rule.
        if (WarningTimeSpan.HasValue)
        {
            if (WarningTimeSpan.Value < 0)
                result.Add(new System.ComponentModel.DataAnnotations.ValidationResult(mandator.ResourceString(_language_id,"JobTimeSpanInvalid"), new[] { mandator.ResourceString(_language_id, "Veldabex.Web.AdminTool.Verwaltung.JobEdit.LabelWarningTimeSpan") }));
        }
        
        if (ErrorTimeSpan.HasValue)
        {
            if (ErrorTimeSpan.Value < 0)
                result.Add(new System.ComponentModel.DataAnnotations.ValidationResult(mandator.ResourceString(_language_id,"JobTimeSpanInvalid"), new[] { mandator.ResourceString(_language_id, "Veldabex.Web.AdminTool.Verwaltung.JobEdit.LabelErrorTimeSpan") }));
        }

        return result;
    }
   
    #endregion

    #region Model Load/Save

    /// <summary>
    /// The language and mandator are captured even for a new job, so validation messages use the
    /// user's language before the first save.
    /// </summary>
    protected override void LoadDataFromDatabase(AppUser currentUser)
    {
        _mandator_id = currentUser.MandantId;
        _language_id = currentUser.LanguageId;

        if (Id.HasValue)
        {
            DataRow dr = BOJobs.Select(Id.Value);

            _name = dr["name"].ToString();
            _description = dr["description"].ToString();
            // The enabled column is read as a short, and any positive value counts as true.
            _enabled = ((short)dr["enabled"]) > 0;
            _jobType = (BOJobs.JobType) dr["jobType"];
            _imageName = dr["imageName"].ToString();
            _typeName = dr["typeName"].ToString();
            _parameters = dr["parameters"].ToString();
            _repeatType = (BOJobs.RepeatType)dr["repeatType"];

            // Nullable columns are assigned only when they are not null. Otherwise the field keeps
            // its earlier value, which is null for a fresh model.
            if (!dr.IsNull("repeatSeconds"))
                _repeatSeconds = (int)dr["repeatSeconds"];

            if (!dr.IsNull("repeatTime"))
                _repeatTime = (TimeSpan)dr["repeatTime"];

            if (!dr.IsNull("repeatDayOfMonth"))
                _repeatDayOfMonth = (int)dr["repeatDayOfMonth"];
            
            if (!dr.IsNull("warnTimeSpan"))
                _warningTimeSpan = (int)dr["warnTimeSpan"];

            if (!dr.IsNull("errorTimeSpan"))
                _errorTimeSpan = (int)dr["errorTimeSpan"];

            _modifiedData = new ModifiedData(dr);
        }
    }

    protected override void SaveDataToDatabase(AppUser currentUser)
    {

        // No Id means the job was never stored, so it is inserted. The creation is logged only
        // when BOJobs.New returns 0.
        if (!Id.HasValue)
        {
            int iRet = BOJobs.New(Name, Description, Enabled, JobType, ImageName, TypeName, Parameters, RepeatType, RepeatSeconds, RepeatTime, RepeatDayOfMonth, currentUser.UserId, WarningTimeSpan, ErrorTimeSpan);
            if (iRet == 0)
            {
                currentUser.LogAction(EnumAction.ActJobSaved, $"New job created: {Name}");
            }
        }
        else
        {
            // The row is read before the update so that the old enabled flag can be compared with
            // the new one.
            DataRow dr = BOJobs.Select(Id.Value);
            
            int iRet = BOJobs.Update(Id.Value, Name, Description, Enabled, JobType, ImageName, TypeName, Parameters, RepeatType, RepeatSeconds, RepeatTime, RepeatDayOfMonth, currentUser.UserId, WarningTimeSpan, ErrorTimeSpan);
            if (iRet == 0)
            {
                if (dr != null)
                {
                    // A change of the enabled flag logs either enabled or disabled and then
                    // returns, so no separate "updated" action is logged. For example, stored true
                    // with Enabled false logs only ActJobDisabled. Other edits fall through to the
                    // generic log.
                    if (dr["enabled"].GetBool() != Enabled)
                    {
                        if (Enabled)
                        {
                            currentUser.LogAction(EnumAction.ActJobEnabled, $"Enabled job: {Name}", 0, Id);
                        }
                        else
                            currentUser.LogAction(EnumAction.ActJobDisabled, $"Disabled job: {Name}", 0, Id);
                        
                        return;
                    }
                }
                currentUser.LogAction(EnumAction.ActJobSaved, $"Updated job: {Name}", 0, Id);
            }
        }
    }

    #endregion
}
