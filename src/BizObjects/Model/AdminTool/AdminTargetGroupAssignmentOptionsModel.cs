using System;
using System.Data;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Model.AdminTool
{
	/// <summary>
	/// Per-mandator options for assigning users to target groups and for how often the assignment
	/// rule runs. Loading and saving are keyed by the current user's mandator id.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class AdminTargetGroupAssignmentOptionsModel : Veldabex.Web.Model.AdminTool.AbstractModelBase<Guid>
	{
		#region Fields

		private bool _createTargetGroups;
		private bool _assignUsers;
		private bool _unassignUsers;

		private BOTargetGroup.RuleExecutionFrequency _executionFrequency;
		private int? _eachTime;
		private int _daysOfWeek;
		private int _dayOfMonth;
		private int _firstLast;
		private bool _overrideUserImport;
		private bool _overrideManual;

		private bool _existsInDb;

		#endregion

		#region Properties

		/// <summary>
		/// Fetch (=create or update from DB) Target Groups with same name and assign user
		/// </summary>
		public bool CreateTargetGroups
		{
			get { return _createTargetGroups; }
			set
			{
				// ChangeDetected runs only when the value really differs, so setting the same
				// value again does not mark the model as changed.
				if (_createTargetGroups != value)
				{
					ChangeDetected();
					_createTargetGroups = value;
				}
			}
		}

		/// <summary>
		/// Assign user to target groups if not already
		/// </summary>
		public bool AssignUsers
		{
			get { return _assignUsers; }
			set
			{
				if (_assignUsers != value)
				{
					ChangeDetected();
					_assignUsers = value;
				}
			}
		}

		/// <summary>
		/// Remove users from target group if no longer in organisation
		/// </summary>
		public bool UnassignUsers
		{
			get { return _unassignUsers; }
			set
			{
				if (_unassignUsers != value)
				{
					ChangeDetected();
					_unassignUsers = value;
				}
			}
		}

		/// <summary>
		/// Wie häufig soll die Sprungregel für die Zuweisung von Zielgruppen evaluiert werden
		/// </summary>
		public BOTargetGroup.RuleExecutionFrequency ExecutionFrequency
		{
			get { return _executionFrequency; }
			// The value stored is whatever TrackChange returns, cast back to the enum, so the enum
			// must keep its int mapping.
			set { _executionFrequency = (BOTargetGroup.RuleExecutionFrequency)TrackChange((int)value, (int)_executionFrequency); }
		}

		/// <summary>
		/// True wenn Optionen fürTarget Groups sich bereits in der Datenbank befinden
		/// </summary>
		public bool ExistsInDb
		{
			get { return _existsInDb; }
			// Only LoadDataFromDatabase sets this, and only when an options row exists.
			private set { _existsInDb = value; }
		}

		/// <summary>
		/// falls Optionen für TargetGroups sich bereits in der Datenbank befinden
		/// dann gibt die Anzahl der Minuten an in denen die Regel einmalig auszuführen ist
		/// </summary>
		public int? EachTime
		{
			get { return _eachTime; }
			set
			{
				if (_eachTime != value)
				{
					ChangeDetected();
					_eachTime = value;
				}
			}
		}

		/// <summary>
		/// Welche Wochentage sollen gesetzt werden(Montag Starten)
		/// Montag==1
		/// Sonntag==64
		/// </summary>
		public int DaysOfWeek
		{
			get { return _daysOfWeek; }
			set
			{
				if (_daysOfWeek != value)
				{
					ChangeDetected();
					_daysOfWeek = value;
				}
			}
		}

		/// <summary>
		/// Wenn die Frequenz auf monatlich geschaltet ist, dann der X-Te des Monats
		/// </summary>
		public int DayOfMonth
		{
			get { return _dayOfMonth; }
			set
			{
				if (_dayOfMonth != value)
				{
					ChangeDetected();
					_dayOfMonth = value;
				}
			}
		}

		/// <summary>
		/// Der wievielte Wochentage soll gemacht werden
		/// 1 ..... First Day X
		/// 10 .... Every SecondDay x
		/// 100 ... Every Third Day x
		/// 1000 .. Every Fourth Day X
		/// -1 .... Last Day x
		/// -10 ... Second Last Day X
		/// -100 .. Third Last Day X
		/// -1000 . Fourth Last Day X
		/// </summary>
		public int FirstLast
		{
			get { return _firstLast; }
			set
			{
				if (_firstLast != value)
				{
					ChangeDetected();
					_firstLast = value;
				}
			}
		}

		/// <summary>
		/// Gibt an ob eine Userimportstabelle eine bestehende Zuordnung überschreiben darf
		/// </summary>
		public bool OverrideUserImport
		{
			get { return _overrideUserImport; }
			set
			{
				if (_overrideUserImport != value)
				{
					ChangeDetected();
					_overrideUserImport = value;
				}
			}
		}
		/// <summary>
		/// Gibt an ob die Sprungregel eine manuelle Zuordnung im UI überschreiben darf
		/// </summary>
		public bool OverrideManual
		{
			get { return _overrideManual; }
			set
			{
				if (_overrideManual != value)
				{
					ChangeDetected();
					_overrideManual = value;
				}
			}
		}
		#endregion

		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
			DataRow dr = BOTargetGroup.GetTargetGroupAssignmentOptions(currentUser.Mandator.Id);
			// With no row every option keeps its field default (false, 0, null) and ExistsInDb
			// stays false. AssignUsers and CreateTargetGroups are false here but true when their
			// column is null.
			if (dr == null)
				return;

			// This is set before parsing, so ExistsInDb is already true if Enum.Parse throws on
			// the stored frequency.
			_existsInDb = true;

			// Enum.Parse accepts either the member name or its number; any other value throws.
			_executionFrequency = (BOTargetGroup.RuleExecutionFrequency)Enum.Parse(typeof(BOTargetGroup.RuleExecutionFrequency),
				dr["executionFrequency"].ToString());
			_daysOfWeek = CommonHelper.GetInt(dr["dayOfWeek"], 0);
			_eachTime = CommonHelper.GetInt(dr["eachTime"]);

			// DayOfMonth and FirstLast are read only for Monthly rules. A DaysOfWeek of 0 means a
			// fixed day of the month (default 1); otherwise the weekday flags combine with
			// FirstLast. For other frequencies both stay 0.
			if (_executionFrequency == BOTargetGroup.RuleExecutionFrequency.Monthly)
			{
				if (_daysOfWeek == 0)
					_dayOfMonth = CommonHelper.GetInt(dr["dayOfMonth"], 1);
				else
					_firstLast = CommonHelper.GetInt(dr["firstLast"], 0);
			}

			_assignUsers = CommonHelper.GetBool(dr["assignUsers"], true);
			_createTargetGroups = CommonHelper.GetBool(dr["createTargetGroups"], true);
			_unassignUsers = CommonHelper.GetBool(dr["unAssignUsers"], false);
			_overrideUserImport = CommonHelper.GetBool(dr["overrideUserImport"], false);
			_overrideManual = CommonHelper.GetBool(dr["overrideManual"], false);
		}


		protected override void SaveDataToDatabase(AppUser currentUser)
		{
			// Loading has no such check and dereferences currentUser directly.
			if (currentUser == null)
				throw new ArgumentNullException("currentUser");

			BOTargetGroup.SaveTargetGroupAssignmentOptions(currentUser.Mandator.Id, this);

			// Changes are reset only after the save call returns, so a failed save leaves them
			// pending.
			ResetChanges();

		}
	}
}
