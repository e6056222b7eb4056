/*
 * Fills training booking entries (room, booking title, start and end dates, buffers, parking,
 * location, media type, overnight stay and a webinar anchor) from a training booking context.
 * Dates are formatted for the recipient's language using the mandator's resources. The webinar
 * entry is built from the training's external link and label through lazily cached checks.
 */
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.DataAccess;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Web.UI;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Training booking placeholder filler.
	/// </summary>
	[ComVisible(true)]
	public class TrainingBookingPlaceholderFiller : IPlaceholderFiller
	{
		private readonly ITrainingBookingContext _context;
		private readonly IActionExecutingUser _executingUser;
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Room,
			PlaceHolderKeys.RoomBooking,
			PlaceHolderKeys.StartDate,
			PlaceHolderKeys.EndDate,
			PlaceHolderKeys.Startdatebuffer,
			PlaceHolderKeys.Enddatebuffer,
			PlaceHolderKeys.HotelParking,
			PlaceHolderKeys.TrainingLocationParking,
			PlaceHolderKeys.Location,
			PlaceHolderKeys.Mediatype,
			PlaceHolderKeys.Overnightstay,
			PlaceHolderKeys.Webinarlink
		};

		public TrainingBookingPlaceholderFiller(ITrainingBookingContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			// FillPlaceholders and the link properties dereference TrainingData on every call, so
			// it must be present from the start.
			if (context.TrainingData == null)
			{
				throw new ArgumentException("The training view model or its ID were null in the context.", "context");
			}

			_context = context;
			_executingUser = new ActionExecutingUser();
		}

		/// <summary>
		/// Gets the list of placeholders to fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		/// <summary>
		/// Fills the placeholders.
		/// </summary>
		/// <param name="placeholderValues">The placeholder values.</param>
		/// <param name="recipient">The recipient.</param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// Loaded on each call because the date format depends on the mandator's resources as
			// well as the recipient's language.
			Mandator mandator = BOMandator.GetMandator(_context.MandatorId);
			placeholderValues[PlaceHolderKeys.Room] = _context.Rooom;
			placeholderValues[PlaceHolderKeys.RoomBooking] = _context.TrainingData.Title;
			// Start and end dates are each formatted separately, with null as the formatter's
			// second argument and the recipient's short date-time format.
			placeholderValues[PlaceHolderKeys.StartDate] = DateRangeFormatter.FormatDateRange(_context.TrainingData.StartDate, null, new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateTimeFormat);
			placeholderValues[PlaceHolderKeys.EndDate] = DateRangeFormatter.FormatDateRange(_context.TrainingData.EndDate, null, new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateTimeFormat);
			// A null buffer is written as the text of its type's default value instead of an empty
			// entry.
			placeholderValues[PlaceHolderKeys.Startdatebuffer] = _context.TrainingData.BufferBefore.GetValueOrDefault().ToString();
			placeholderValues[PlaceHolderKeys.Enddatebuffer] = _context.TrainingData.BufferAfter.GetValueOrDefault().ToString();
			placeholderValues[PlaceHolderKeys.HotelParking] = _context.HotelParking;
			placeholderValues[PlaceHolderKeys.TrainingLocationParking] = _context.TrainingLocationParking;
			placeholderValues[PlaceHolderKeys.Location] = _context.TrainingData.Location;
			placeholderValues[PlaceHolderKeys.Mediatype] = _context.MediaType;
			placeholderValues[PlaceHolderKeys.Overnightstay] = _context.OvernightStay;

			placeholderValues[PlaceHolderKeys.Webinarlink] = GetExternalTrainingLink();

		}

		/// <summary>
		/// Computed on first read and cached for the lifetime of the instance, so later changes to
		/// TrainingData.ExternalLink are not seen.
		/// </summary>
		private bool HasExternalTrainingLink
		{
			get
			{
				if (!_hasExternalTrainingLink.HasValue)
				{
					_hasExternalTrainingLink = !string.IsNullOrWhiteSpace(_context.TrainingData.ExternalLink);
				}

				return _hasExternalTrainingLink.Value;
			}
		}
		private bool? _hasExternalTrainingLink;

		private bool HasExternalTrainingLinkLabel
		{
			get
			{
				if (!_hasExternalTrainingLinkLabel.HasValue)
				{
					_hasExternalTrainingLinkLabel = !string.IsNullOrWhiteSpace(_context.TrainingData.ExternalLinkLabel);
				}

				return _hasExternalTrainingLinkLabel.Value;
			}
		}
		private bool? _hasExternalTrainingLinkLabel;


		private string ExternalTrainingLink
		{
			get
			{
				if(!HasExternalTrainingLink)
				{
					return string.Empty;
				}

				return _context.TrainingData.ExternalLink;
			}
		}

		/// <summary>
		/// Falls back to the link itself when the label is blank.
		/// </summary>
		private string ExternalTrainingLinkLabel
		{
			get
			{
				if(!HasExternalTrainingLinkLabel)
				{
					return ExternalTrainingLink;
				}

				return _context.TrainingData.ExternalLinkLabel;

			}
		}

		/// <summary>
		/// Gets the external training link as an HTML anchor.
		/// </summary>
		private string GetExternalTrainingLink()
		{

			string externaltrainingLink = string.Empty;

			if (HasExternalTrainingLink)
			{
				// Example: link "L" with a whitespace label gives "<a href='L'>L</a>"; with no
				// link the entry stays empty.
				externaltrainingLink = string.Format("<a href='{0}'>{1}</a>", ExternalTrainingLink, ExternalTrainingLinkLabel);
			}

			return externaltrainingLink;
		}
	}
}
