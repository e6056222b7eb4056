/*
 * Fills hotel, hotel details, hotel parking and preconditions entries for one affected user of a
 * training event, and also writes that user's display name, first name and last name. Hotels come
 * from a database query per training and user. Their names, details and parking addresses are
 * joined in row order, and each parking address is loaded from the database separately. Nothing is
 * written when no user id was given, and a failure while reading hotels is logged, leaving only
 * the name and preconditions entries.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for {hotel} and {hoteldetails} placeholder
	/// </summary>
	[ComVisible(true)]
	public class TrainingEventHotelPlaceholderFiller : IPlaceholderFiller
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(TrainingEventHotelPlaceholderFiller));
		private readonly int? _affectedUserId;
		private readonly string _preconditions;
		private readonly Guid _trainingId;
		public List<string> PlaceholdersFilled 
		{ 
			get
			{
				// Fills the list on the first read; later reads return the same four keys.
				if(_placeholdersFilled.Count == 0)
				{
					_placeholdersFilled.Add(PlaceHolderKeys.Hotel);
					_placeholdersFilled.Add(PlaceHolderKeys.Hoteldetails);
					_placeholdersFilled.Add(PlaceHolderKeys.HotelParking);
					_placeholdersFilled.Add(PlaceHolderKeys.Preconditions);
				}

				return _placeholdersFilled;
			}
		}
		private readonly List<string> _placeholdersFilled = new List<string>();

		/// <summary>
		/// No arguments are checked; a null user id makes FillPlaceholders write nothing.
		/// </summary>
		public TrainingEventHotelPlaceholderFiller(int? affectedUserId, Guid trainingId, string preconditions)
		{
			_affectedUserId = affectedUserId;
			_preconditions = preconditions;
			_trainingId = trainingId;
		}

		/// <summary>
		/// Fills the placeholders.
		/// </summary>
		/// <param name="placeholderValues">The placeholder values.</param>
		/// <param name="recipient">The recipient.</param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// No affected user -> exit
			if (!_affectedUserId.HasValue)
			{
				return;
			}

			AppUser affectedUser = AppUser.Get(_affectedUserId.Value, false);

			// The unknown text is used only when both names are empty; first "" and last "Lee"
			// gives " Lee".
			if (string.IsNullOrEmpty(affectedUser.Firstname) && string.IsNullOrEmpty(affectedUser.Lastname))
			{
				placeholderValues[PlaceHolderKeys.User] = affectedUser.ResourceString("AdminTool.General.Unknown");
			}
			else
			{
				placeholderValues[PlaceHolderKeys.User] = affectedUser.Firstname + " " + affectedUser.Lastname;
			}

			placeholderValues[PlaceHolderKeys.Firstname] = affectedUser.Firstname;
			placeholderValues[PlaceHolderKeys.Lastname] = affectedUser.Lastname;
			// Written before the try block so these entries survive a hotel lookup failure.
			placeholderValues[PlaceHolderKeys.Preconditions] = _preconditions;

			try
			{
				string hotelname = string.Empty;
				string hoteldetails = string.Empty;
				string parking = string.Empty;
				int i = 0;

				DataTable hotels = BOHotels.GetHotelsForTrainingEvent(_trainingId, _affectedUserId.Value);
                bool mustReserveHotel = true;

                // Only the first row's required value decides; a 0 there suppresses all hotel
                // entries, which then stay empty.
                if (hotels.Columns.Contains("required") && hotels.Rows.Count > 0)
                {
                    if (CommonHelper.GetInt(hotels.Rows[0]["required"]) == 0)
                    {
                        mustReserveHotel = false;
                    }
                }

                if (hotels.Rows.Count > 0 && mustReserveHotel)
				{
					foreach (DataRow row in hotels.Rows)
					{
						// Separators are added before every row after the first, even when that
						// row's value is null, so names "A" and null give "A, ".
						if (i > 0)
						{
							hotelname += ", ";
							hoteldetails += "<br>";
							parking += "<br>";
						}

						i++;

						if (!row.IsNull("hotelName"))
							hotelname += row["hotelName"].ToString();

						if (!row.IsNull("details"))
							hoteldetails += row["details"].ToString();

						if (!row.IsNull("parkingAddress_id"))
							parking += FillPlaceholderParkingAddress(CommonHelper.GetGuid(row["parkingAddress_id"]));
					}
				}

				// The no-overnight text appears only when the query returned no rows, not when a
				// reservation is not required.
				if(string.IsNullOrEmpty(hotelname) && hotels.Rows.Count <= 0)
				{
					hotelname = affectedUser.ResourceString("MailTemplate.AdminTool.Placeholder.hotel.NoOvernight");
				}

				placeholderValues[PlaceHolderKeys.Hotel] = hotelname;
				placeholderValues[PlaceHolderKeys.Hoteldetails] = hoteldetails;
				placeholderValues[PlaceHolderKeys.HotelParking] = parking;
			}
			catch (Exception ex)
			{
				log.Warn(string.Format("Caught exception when trying to set place holder {{hotel}} or {{hoteldetails}}"), ex);
			}
		}

		/// <summary>
		/// Loads the address by id and formats it as title, then street and number, then country,
		/// zip code and town on one line, with "&lt;br&gt;" breaks; blank parts are dropped.
		/// Returns an empty string when the loaded address reports IsEmpty. Example: street "Main",
		/// number "5", zip "123", town "T" and nothing else gives "Main 5&lt;br&gt;123 T".
		/// </summary>
		protected string FillPlaceholderParkingAddress(Guid parkingAddress)
		{
			var parkingAddressObject = new BOOrganisationUnits.Address();
			parkingAddressObject.Id = parkingAddress;
			parkingAddressObject.LoadDataFromDatabase();

			var title = parkingAddressObject.Title;
			var strasse = parkingAddressObject.StreetName;
			var hausnummer = parkingAddressObject.StreetNumber;
			var land = parkingAddressObject.Country;
			var postleitzahl = parkingAddressObject.ZipCode;
			var ort = parkingAddressObject.Town;

			var result = $"{(string.IsNullOrEmpty(title) ? "" : title + "<br>")}" +
									 $"{(string.IsNullOrEmpty(strasse) && string.IsNullOrEmpty(hausnummer) ? "" : strasse + " " + hausnummer + "<br>")}" +
									 $"{(string.IsNullOrEmpty(land) ? "" : land + " ")}" +
									 $"{(string.IsNullOrEmpty(postleitzahl) ? "" : postleitzahl + " ")}" +
									 $"{(string.IsNullOrEmpty(ort) ? "" : ort)}";
			if (!parkingAddressObject.IsEmpty)
			{
				return result;
			}

			return "";
		}
	}
}
