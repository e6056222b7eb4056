/*
 * Holds one hotel record for the admin tool and moves it between the hotel business layer and the
 * editing UI. Every scalar setter calls ChangeDetected only when the value differs. HasChanged
 * also folds in the change state of the two Address objects, so an edit anywhere makes a save
 * happen. LoadDataFromDatabase either reads the hotel row for the current Id and then loads both
 * addresses by their stored ids, or, when there is no Id, assigns a new Guid and blank defaults.
 * SaveDataToDatabase writes both addresses first, because their Ids are passed to SaveHotel, and
 * saves annotations last.
 */
using System;
using System.Data;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model;
using Veldabex.Core;
using WELRODOR.Utils;
using HotelStatus = Veldabex.BizObjects.BOHotels.HotelStatus;
using Address = Veldabex.BizObjects.BOOrganisationUnits.Address;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable]
	public class HotelModel : AnnotationsModelBase, ITitledModel
	{
		private string _title;
		private string _titleForLearners;
		private string _lockbox;
		private string _phoneNumber;
		private string _faxNumber;
		private string _email;
		private string _homepage;
		private string _contactPerson;

		/// <summary>
		/// Audit fields are filled only from the database row and are exposed read-only through
		/// ModifiedData. They have no setters, so they never go through ChangeDetected.
		/// </summary>
		private DateTime? _created;
		private string _createdBy;
		private DateTime? _modified;
		private int? _modifiedByUserId;
		private string _modifiedBy;
		/// <summary>
		/// Starts at 0 rather than null. A load overwrites it, and it becomes null when the row's
		/// column is not an int.
		/// </summary>
		private	int? _createdByUserId = 0;
    	
		private HotelStatus _status;
		/// <summary>
		/// Read-only count taken from the hotel row. It has no setter and is not part of change
		/// tracking or saving.
		/// </summary>
		private int _assignedCount;
		private string _info;
		private string _comment;
		private decimal? _package;
		private decimal? _singleRoom;
		private decimal? _doubleRoom;
		private decimal? _lunchPackage;
		private decimal? _dinnerPackage;


		/// <summary>
		/// Both addresses start as fresh Address objects, so HasChanged and SaveDataToDatabase can
		/// call into them on a hotel whose data was never loaded.
		/// </summary>
		private Address _parkingAddress = new Address();
		private Address _address = new Address();

		private string _iban;
		private string _swift;

		private int _timeToCancel;

		#region HasChanged

		public override bool HasChanged
		{
			get
			{
				// Address edits do not call ChangeDetected on this model. OR-ing in the two
				// address flags makes an edited address alone enough to trigger a save.
				return base.HasChanged || Address.HasChanged || ParkingAddress.HasChanged;
			}
		}
		#endregion

		#region Title

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				// Assigning an equal value leaves the change flag untouched. The same
				// compare-then-flag pattern repeats in every tracked setter below.
				if (_title != value)
				{
					ChangeDetected();
					_title = value;
				}
			}
		}
		#endregion

		#region TitleForLearners

		public string TitleForLearners
		{
			get
			{
				return _titleForLearners;
			}
			set
			{
				if (_titleForLearners != value)
				{
					ChangeDetected();
					_titleForLearners = value;
				}
			}
		}
		#endregion	

		#region Lockbox

		public string Lockbox
		{
			get
			{
				return _lockbox;
			}
			set
			{
				if (_lockbox != value)
				{
					ChangeDetected();
					_lockbox = value;
				}
			}
		}
		#endregion

		#region PhoneNumber

		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}
			set
			{
				if (_phoneNumber != value)
				{
					ChangeDetected();
					_phoneNumber = value;
				}
			}
		}
		#endregion
		
		#region FaxNumber

		public string FaxNumber
		{
			get
			{
				return _faxNumber;
			}
			set
			{
				if (_faxNumber != value)
				{
					ChangeDetected();
					_faxNumber = value;
				}
			}
		}
		#endregion

		#region Email

		public string Email
		{
			get
			{
				return _email;
			}
			set
			{
				if (_email != value)
				{
					ChangeDetected();
					_email = value;
				}
			}
		}
		#endregion	

		#region Homepage

		public string Homepage
		{
			get
			{
				return _homepage;
			}
			set
			{
				if (_homepage != value)
				{
					ChangeDetected();
					_homepage = value;
				}
			}
		}
		#endregion

		#region ContactPerson

		public string ContactPerson
		{
			get
			{
				return _contactPerson;
			}
			set
			{
				if (_contactPerson != value)
				{
					ChangeDetected();
					_contactPerson = value;
				}
			}
		}
		#endregion	

		#region ModifiedData

		[NotViewEquatable]
		public ModifiedData ModifiedData
		{
			get
			{
				// Rebuilt from the audit fields on each read. Modification info is added only when
				// there is both a modified date and a non-empty modifier name. For example, a row
				// with a date but a DBNull modifier reports creation data only.
				var data = ModifiedData.EmptyData;
				data.Created = _created;
				data.CreatedBy = _createdBy;
				if (_modified.HasValue &&
					!string.IsNullOrEmpty(_modifiedBy))
				{
					data.Modified = _modified;
					data.ModifiedBy = _modifiedBy;
				}
				return data;
			}
		}
		#endregion

		#region Status

		public HotelStatus Status
		{
			get
			{
				return _status;
			}
			set
			{
				if (_status != value)
				{
					ChangeDetected();
					_status = value;
				}
			}
		}
		#endregion

		#region AssignedCount

		public int AssignedCount
		{
			get
			{
				return _assignedCount;
			}
		}
		#endregion

		#region Info

		public string Info
		{
			get
			{
				return _info;
			}
			set
			{
				if (_info != value)
				{
					ChangeDetected();
					_info = value;
				}
			}
		}
		#endregion

		#region Comment

		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				if (_comment != value)
				{
					ChangeDetected();
					_comment = value;
				}
			}
		}
		#endregion	

		#region Package

		public decimal? Package
		{
			get
			{
				return _package;
			}
			set
			{
				// The nullable comparison treats null and 0 as different. Clearing a price from 0
				// to null therefore counts as a change.
				var _currentValue = _package;
				var _newValue = value;

				if (_currentValue != _newValue)
				{
					ChangeDetected();
					_package = value;
				}
			}

		}
		#endregion

		#region SingleRoom
		public decimal? SingleRoom
		{
			get { return _singleRoom; }
			set
			{
				var _currentValue = _singleRoom;
				var _newValue = value;

				if (_currentValue != _newValue)
				{
					ChangeDetected();
					_singleRoom = value;
				}
			}

		}
		#endregion

		#region  DoubleRoom
		public decimal? DoubleRoom
		{
			get { return _doubleRoom; }
			set
			{
				var _currentValue = _doubleRoom;
				var _newValue = value;

				if (_currentValue != _newValue)
				{
					ChangeDetected();
					_doubleRoom = value;
				}
			}

		}
		#endregion

		#region  LunchPackage
		public decimal? LunchPackage
		{
			get { return _lunchPackage; }
			set
			{
				var _currentValue = _lunchPackage;
				var _newValue = value;

				if (_currentValue != _newValue)
				{
					ChangeDetected();
					_lunchPackage = value;
				}
			}

		}
		#endregion
		#region  DinnerPackage

		public decimal? DinnerPackage
		{
			get { return _dinnerPackage; }
			set
			{
				var _currentValue = _dinnerPackage;
				var _newValue = value;

				if (_currentValue != _newValue)
				{
					ChangeDetected();
					_dinnerPackage = value;
				}
			}

		}
		#endregion

		#region	Iban

		public string Iban
		{
			get { return _iban; }
			set
			{
				if (_iban != value)
				{
					ChangeDetected();
					_iban = value;
				}
			}
		}

		#endregion

		#region Swift

		public string Swift
		{
			get { return _swift; }
			set
			{
				if (_swift != value)
				{
					ChangeDetected();
					_swift = value;
				}
			}
		}
		#endregion

		#region TimeToCancel
		public int TimeToCancel
		{
			get { return _timeToCancel; }
			set
			{
				if (_timeToCancel != value)
				{
					ChangeDetected();
					_timeToCancel = value;
				}
			}
		}

		#endregion

		#region ParkingAddress

		/// <summary>
		/// Replacing the Address object does not call ChangeDetected. Only the new object's own
		/// HasChanged can make the hotel count as changed.
		/// </summary>
		public Address ParkingAddress
		{
			get
			{
				return _parkingAddress;
			}
			set
			{
				_parkingAddress = value;
			}
		}
		#endregion

		#region Address

		public Address Address
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
			}
		}
		#endregion

		#region ModelTitle

		public string ModelTitle
		{
			get
			{
				return Title;
			}
		}
		#endregion


		#region Constructors

		public HotelModel(): base() { }
		#endregion

		#region LoadDataFromDatabase

		/// <summary>
		/// LoadDataFromDatabase
		/// </summary>
		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
			// With an Id, the stored hotel is loaded. Without one, the model is set up as a new
			// hotel.
			if (this.Id.HasValue)
			{
				// If no row comes back, nothing is assigned and the model keeps its current
				// values.
				DataRow dr = BOHotels.GetHotel(Id.Value);
				if (dr != null)
				{
					Title = dr["title"].ToString();
					TitleForLearners = dr["titleForLearners"].ToString();
					Lockbox = dr["lockbox"].ToString();
					PhoneNumber = dr["phoneNumber"].ToString();
					FaxNumber = dr["faxNumber"].ToString();
					Email = dr["email"].ToString();
					Homepage = dr["homepage"].ToString();
					ContactPerson = dr["contactPerson"].ToString();
					// The column is read with 0 given as the default argument, then cast to
					// HotelStatus.
					Status = (HotelStatus)CommonHelper.GetInt(dr["status"], 0);
					Info = dr["info"].ToString();
					Comment = dr["comment"].ToString();
					Package = CommonHelper.GetDecimal(dr["package"]);
					SingleRoom = CommonHelper.GetDecimal(dr["singleRoom"]);
					DoubleRoom = CommonHelper.GetDecimal(dr["doubleRoom"]);
					LunchPackage = CommonHelper.GetDecimal(dr["lunchPackage"]);
					DinnerPackage = CommonHelper.GetDecimal(dr["dinnerPackage"]);
					Iban = dr["iban"].ToString();
					Swift = dr["swift"].ToString();

					TimeToCancel = CommonHelper.GetInt(dr["timeToCancel"], 0);

					// Mandator owner of the hotel, kept in the base class field.
					_createdByMandator = CommonHelper.GetGuid(dr["mandator_id"]);

					_created = CommonHelper.GetDate(dr["created"]);
					// "as int?" yields null for DBNull or for any value that is not a boxed int.
					_createdByUserId = dr["createdBy_user_id"] as int?;
					_createdBy = dr["createdBy"].ToString();

					_modified = CommonHelper.GetDate(dr["modified"]);
					// "as string" keeps DBNull as null, whereas ToString would give an empty
					// string. ModifiedData's null-or-empty check works with either.
					_modifiedBy = dr["modifiedBy"] as string;
					_modifiedByUserId = dr["modifiedBy_user_id"] as int?;

					_assignedCount = CommonHelper.GetInt(dr["assignedCount"], 0);

					LoadAnnotations(currentUser);

					// Replaces the default empty addresses with ones bound to the stored ids. Each
					// address then loads its own data.
					Address = new Address(CommonHelper.GetGuid(dr["address_id"]));
					Address.LoadDataFromDatabase();
					ParkingAddress = new Address(CommonHelper.GetGuid(dr["parkingAddress_id"]));
					ParkingAddress.LoadDataFromDatabase();
				}
			}
			else // New Hotel has to be created
			{
				// New hotel: a fresh Guid, status InActive, and prices set to 0 rather than null.
				// TimeToCancel and both addresses keep their constructed values.
				Id = Guid.NewGuid();
				Title = "";
				TitleForLearners = "";
				Lockbox = "";
				PhoneNumber = "";
				FaxNumber = "";
				Email = "";
				Homepage = "";
				ContactPerson = "";
				Status = HotelStatus.InActive;
				Info = "";
				Comment = "";
				Package = new decimal();
				SingleRoom = new decimal();
				DoubleRoom = new decimal();
				LunchPackage = new decimal();
				DinnerPackage = new decimal();
				Iban = "";
				Swift = "";
			}
		}
		#endregion

		#region SaveDataToDatabase

		/// <summary>
		/// SaveDataToDatabase
		/// </summary>
		protected override void SaveDataToDatabase(AppUser currentUser)
		{
			// When nothing changed, nothing is written, annotations included.
			if (HasChanged)
			{
				// Addresses are saved before the hotel so the hotel row can reference their Ids.
				Address.SaveDataToDatabase(currentUser);
				ParkingAddress.SaveDataToDatabase(currentUser);
				
				// Normally the Id is already set by the load. This guard covers a model that is
				// saved without being loaded first.
				if (!Id.HasValue)
					Id = Guid.NewGuid();

				BOHotels.SaveHotel(currentUser.UserId,
					currentUser.MandantId,
					Id.Value,
					Title,
					TitleForLearners,
					Lockbox,
					PhoneNumber,
					FaxNumber,
					Email,
					Homepage,
					ContactPerson,
					Status,
					Info,
					Comment,
					Package,
					SingleRoom,
					DoubleRoom,
					LunchPackage,
					DinnerPackage,
					Iban,
					Swift,
					TimeToCancel,
					Address.Id,
					ParkingAddress.Id);

				// Annotations are saved only after the hotel row exists, and only when something
				// changed.
				SaveAnnotations(currentUser);
			}
		}
		#endregion
	}
}
