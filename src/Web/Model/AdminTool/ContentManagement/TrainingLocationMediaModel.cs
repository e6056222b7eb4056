/*
 * Admin-tool model for one media item at a training location, holding inventory data such as
 * quantity, supplier and purchase details. Every setter except Media_id calls ChangeDetected on a
 * real change, and that decides whether SaveDataToDatabase writes anything. LoadDataFromDatabase
 * reads the row for the current Id, or, with no Id, creates a new Guid and an empty title.
 * Validate checks the title and location and is called separately from saving. Annotations are
 * loaded and saved together with the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model;
using WELRODOR.Utils;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable]
	public class TrainingLocationMediaModel : AnnotationsModelBase, ITitledModel
	{
		/// <summary>
		/// Not change-tracked, and not read by the load or save in this class.
		/// </summary>
		private Guid? _media_id;
		private string _title;
		private string _description;
		private string _serialNumber;
		private string _manufacturer;
		private int? _quantity;
		private string _supplier;
		private int? _purchaseYear;
		private decimal? _purchaseCost;
		private string _inventoryNumber;
		private string _otherLocation;
		private Guid? _mediaType_id;
		private Guid? _room_id;
		private Guid? _location_id;
		/// <summary>
		/// Built from the whole row at load time. It stays null for a new media item, so
		/// ModifiedData can return null.
		/// </summary>
		private ModifiedData _modifyData;

		#region Media_id
		public Guid? Media_id
		{
			get
			{
				return _media_id;
			}

			set
			{
				_media_id = value;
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
				if (_title != value)
				{
					ChangeDetected();
					_title = value;
				}
			}
		}
		#endregion

		#region Description
		public string Description
		{
			get
			{
				return _description;
			}

			set
			{
				if (_description != value)
				{
					ChangeDetected();
					_description = value;
				}
			}
		}
		#endregion

		#region SerialNumber
		public string SerialNumber
		{
			get
			{
				return _serialNumber;
			}

			set
			{
				if (_serialNumber != value)
				{
					ChangeDetected();
					_serialNumber = value;
				}
			}
		}
		#endregion

		#region Manufacturer
		public string Manufacturer
		{
			get
			{
				return _manufacturer;
			}

			set
			{
				if (_manufacturer != value)
				{
					ChangeDetected();
					_manufacturer = value;
				}
			}
		}
		#endregion

		#region Quantity
		public int? Quantity
		{
			get
			{
				return _quantity;
			}

			set
			{
				if (_quantity != value)
				{
					ChangeDetected();
					_quantity = value;
				}
			}
		}
		#endregion

		#region Supplier
		public string Supplier
		{
			get
			{
				return _supplier;
			}

			set
			{
				if (_supplier != value)
				{
					ChangeDetected();
					_supplier = value;
				}
			}
		}
		#endregion

		#region PurchaseYear
		public int? PurchaseYear
		{
			get
			{
				return _purchaseYear;
			}

			set
			{
				if (_purchaseYear != value)
				{
					ChangeDetected();
					_purchaseYear = value;
				}
			}
		}
		#endregion

		#region PurchaseCost
		public decimal? PurchaseCost
		{
			get
			{
				return _purchaseCost;
			}

			set
			{
				if (_purchaseCost != value)
				{
					ChangeDetected();
					_purchaseCost = value;
				}
			}
		}
		#endregion

		#region InventoryNumber
		public string InventoryNumber
		{
			get
			{
				return _inventoryNumber;
			}

			set
			{
				if (_inventoryNumber != value)
				{
					ChangeDetected();
					_inventoryNumber = value;
				}
			}
		}
		#endregion

		#region OtherLocation
		public string OtherLocation
		{
			get
			{
				return _otherLocation;
			}

			set
			{
				if (_otherLocation != value)
				{
					ChangeDetected();
					_otherLocation = value;
				}
			}
		}
		#endregion

		#region MediaType_id
		public Guid? MediaType_id
		{
			get
			{
				return _mediaType_id;
			}

			set
			{
				if (_mediaType_id != value)
				{
					ChangeDetected();
					_mediaType_id = value;
				}
			}
		}
		#endregion

		#region Room_id
		public Guid? Room_id
		{
			get
			{
				return _room_id;
			}

			set
			{
				if (_room_id != value)
				{
					ChangeDetected();
					_room_id = value;
				}
			}
		}
		#endregion

		#region Location_id
		public Guid? Location_id
		{
			get
			{
				return _location_id;
			}

			set
			{
				if (_location_id != value)
				{
					ChangeDetected();
					_location_id = value;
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
				return _modifyData;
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

		#region LoadDataFromDatabase
		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
			if (Id.HasValue)
			{
				// If no row comes back, nothing is assigned and the model keeps its current
				// values.
				DataRow dr = BOTrainingLocations.GetTrainingLocationMedia(Id.Value);
				if (dr != null)
				{
					Title = dr["title"].ToString();
					Description = dr["description"].ToString();
					MediaType_id = CommonHelper.GetGuidNullable(dr["mediaType_id"]);
					Quantity = CommonHelper.GetInt(dr["quantity"]);
					Manufacturer = dr["manufacturer"].ToString();
					SerialNumber = dr["serialNumber"].ToString();
					Supplier = dr["supplier"].ToString();
					PurchaseYear = CommonHelper.GetInt(dr["purchaseYear"]);
					PurchaseCost = CommonHelper.GetDecimal(dr["purchaseCost"]);
					InventoryNumber = dr["inventoryNumber"].ToString();
					OtherLocation = dr["otherLocation"].ToString();
					Location_id = CommonHelper.MakeNullable(CommonHelper.GetGuid(dr["location_id"]));
					Room_id = CommonHelper.MakeNullable(CommonHelper.GetGuid(dr["room_id"]));

					// Mandator owner of the record, kept in the base class field.
					_createdByMandator = CommonHelper.GetGuid(dr["mandator_id"]);
					_modifyData = new ModifiedData(dr);

					LoadAnnotations(currentUser);
				}
			}
			else // New Media has to be created
			{
				// New media item: only the Id and Title are set, and every other field keeps its
				// default.
				Id = Guid.NewGuid();
				Title = "";
			}
		}
		#endregion

		#region Validate
		/// <summary>
		/// Validates this instance.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
		{
			// Collects every failure instead of stopping at the first one, so the UI can show them
			// all together.
			List<ValidationResult> errorResults = new List<ValidationResult>();
			try
			{
				// The title is required and limited to 254 characters. 254 passes; 255 fails.
				// Messages and member names come from the mandator's resource strings.
				if (String.IsNullOrEmpty(Title))
				{
                    errorResults.Add(new ValidationResult(mandator.ResourceString(
                        "AdminTool.General.Error.TitleNotEmptyMessage"), new[]
					{
                        mandator.ResourceString(
                            "AdminTool.General.Caption.Title")
					}));
                }
				else if (Title.Length > 254)
				{
					errorResults.Add(new ValidationResult(mandator.ResourceString(
						"AdminTool.General.Error.Title.TooLong"), new[]
					{
						mandator.ResourceString(
							"AdminTool.General.Caption.Title")
					}));
				}

			// A null location is accepted. Only an explicit Guid.Empty is rejected.
			if (Location_id != null)
			{
				if (Location_id == Guid.Empty)
				{
					errorResults.Add(new ValidationResult(mandator.ResourceString(
						"AdminTool.Trainings.Locations.Media.ValidatorLocation"), new[]
					{
						mandator.ResourceString(
							"AdminTool.General.Caption.TrainingLocation")
					}));
				}
			}
		}
			catch (ValidationException ex)
			{
				// A ValidationException thrown inside the checks becomes one more result instead
				// of propagating. Results added before it are kept.
				errorResults.Add(ex.ValidationResult);
		}
		return errorResults;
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
				if (!Id.HasValue)
					Id = Guid.NewGuid();

				// The record is keyed by Id. Media_id is not passed to the save.
				BOTrainingLocations.SaveTrainingLocationMedia(currentUser.UserId,
					currentUser.MandantId,
					Id.Value,
					MediaType_id,
					Location_id,
					Room_id,
					Title,
					Description,
					Quantity,
					Manufacturer,
                    SerialNumber,
                    Supplier,
					PurchaseYear,
					PurchaseCost,
					InventoryNumber,
					OtherLocation);

				// Annotations are saved after the media row, and only when something changed.
				SaveAnnotations(currentUser);
			}
		}
        #endregion
    }
}
