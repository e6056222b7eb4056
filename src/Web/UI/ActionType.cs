/*
 * Turns an item's booking facts into the single catalogue action a learner is offered, and builds
 * date and time format options from localized resource strings. EduCatalogAction works everything
 * out once in its constructor, reading its nullable inputs in a fixed priority order and exposing
 * the outcome through read-only properties. Localization wraps one of two resource lookup
 * delegates, chosen by which constructor ran. Every format property builds a fresh
 * DateRangeFormatOptions on each read, looking up the resource keys and the culture again.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Web.UI
{
	public class EduCatalogAction
	{
		public ActionType ActionType { get; private set; }
		public string Status { get; private set; }
		public string ExternalOrderingLink { get; private set; }

		/// <summary>
		/// Checks run in priority order: open access, then direct assignment, then an active
		/// request, then the maximum flag, then booking, and a null flag counts as false. Example:
		/// with no open access, no assignment and requestStatus Denied, the result is ActionType
		/// Status with the Denied text, even when isMaximumReached is true.
		/// </summary>
		public EduCatalogAction(ItemType itemType, bool? isItemAvailableWithoutBooking, bool? doesDirectAssignmentExists,
			BookingState? requestStatus, bool? isMaximumReached, string externalOrderingLink)
		{
			if (isItemAvailableWithoutBooking.HasValue && isItemAvailableWithoutBooking.Value == true)
			{
				ActionType = ActionType.StartOpen;
			}
			else if (doesDirectAssignmentExists.HasValue && doesDirectAssignmentExists.Value == true)
			{
				ActionType = ActionType.StartOpen;
			}
			else
			{
				// A request counts as active only when it has a value other than None, Removed or
				// BookingCancelled. Any active state yields the Status action, but only Requested
				// and Denied set a Status text; any other active state leaves Status null.
				if (requestStatus.HasValue &&
					(!requestStatus.Value.Equals(BookingState.None) &&
					 !requestStatus.Value.Equals(BookingState.Removed) &&
					 !requestStatus.Value.Equals(BookingState.BookingCancelled)))
				{
					if (requestStatus.Value.Equals(BookingState.Requested))
					{
						Status = "LearnerDesktop.Catalogue.TopicArea.Item.Requested";
					}
					else if (requestStatus.Value.Equals(BookingState.Denied))
					{
						Status = "LearnerDesktop.Catalogue.TopicArea.Item.Denied";
					}
					ActionType = ActionType.Status;
				}
				else if (isMaximumReached.HasValue && isMaximumReached.Value == true)
				{
					Status = "LearnerDesktop.Catalogue.TopicArea.Item.MaximumReached";
					ActionType = ActionType.Status;
				}
				else
				{
					// Book is the fallback; a non-empty link upgrades it to ExternalOrderLink, and
					// this is the only path that fills ExternalOrderingLink.
					ActionType = ActionType.Book;
					if (!string.IsNullOrEmpty(externalOrderingLink))
					{
						ExternalOrderingLink = externalOrderingLink;
						ActionType = ActionType.ExternalOrderLink;
					}
				}
			}
			// A training title always ends as OpenToBook, overriding every earlier choice, while
			// any Status text or link set above is kept.
			if (itemType.Equals(ItemType.TrainingTitle))
			{
				ActionType = ActionType.OpenToBook;
			}
		}
	}

	public class LinkOptions
	{
		public bool IsOverlay { get; set; }
		public string[] ExecParams { get; set; }
	}

	/// <summary>
	/// Each constructor sets exactly one lookup delegate, and ResourceString and GetCultureInfo
	/// tell which mode is active by testing whether the user-language delegate is null.
	/// </summary>
	public class Localization
	{
		private int _language_id;
		private System.Func<int, string,string> _resourceStringWithLanguage;
		private System.Func<string, string> _resourceStringUserLanguage;

		public const string DATE_FORMAT_KEY = "ShortDateFormatString";
		public const string LONG_DATE_FORMAT_KEY = "LongDateFormatString";
		public const string LONG_DATE_NO_WEEK = "LongDateOnlyFormatString";
		public const string TIME_FORMAT_KEY = "TimeOnlyString";
		public const string LONG_TIME_FORMAT_KEY = "LongTimeOnlyString";
		public const string SHORT_DATE_COMMA_SEPARATED_TIME = "DateTimeFormatString";
		public const string SHORT_DATE_WITHOUT_YEAR_FORMAT_KEY = "ShortDateWithoutYearFormatString";

		public const string RESTRICTEDFROM = "LearnerDesktop.ToggleControl.Text.RestrictedFrom";
		public const string RESTRICTEDTO = "LearnerDesktop.ToggleControl.Text.RestrictedTill";

		public Localization(int languageId, System.Func<int, string, string> resourceString)
		{
			_language_id = languageId;
			_resourceStringWithLanguage = resourceString;
		}

		/// <summary>
		/// In this mode the language id stays 0 and the formats always use the invariant culture.
		/// </summary>
		public Localization(System.Func<string, string> resourceString)
		{
			_resourceStringUserLanguage = resourceString;
		}

		private string ResourceString(string key)
		{
			if (_resourceStringUserLanguage != null)
			{
				return _resourceStringUserLanguage(key);
			}
			else
			{
				return _resourceStringWithLanguage(_language_id, key);
			}
		}

		/// <summary>
		/// Scans every specific culture on each call and returns the first whose LCID equals the
		/// stored language id. With no match, or in user-language mode, the invariant culture is
		/// returned.
		/// </summary>
		private System.Globalization.CultureInfo GetCultureInfo()
		{
			if (_resourceStringUserLanguage == null)
			{
				foreach (System.Globalization.CultureInfo culture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures))
				{
					if (culture.LCID == _language_id)
					{
						return culture;
					}
				}
			}

			return System.Globalization.CultureInfo.InvariantCulture;
		}

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions ShortDateTimeFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(DATE_FORMAT_KEY),
				TimeFormat = ResourceString(TIME_FORMAT_KEY),
				CultureInfo = GetCultureInfo()
			};

		/// <summary>
		/// Only one resource pattern is used here; TimeFormat stays empty.
		/// </summary>
		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions ShortDateCommaTimeFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(SHORT_DATE_COMMA_SEPARATED_TIME),
				TimeFormat = string.Empty,
				CultureInfo = GetCultureInfo()
				
		
			};

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions ShortDateOnlyFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(DATE_FORMAT_KEY),
				TimeFormat = string.Empty,
				CultureInfo = GetCultureInfo()
			};

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions LongDateOnlyNoWeekFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(LONG_DATE_NO_WEEK),
				TimeFormat = string.Empty,
				CultureInfo = GetCultureInfo()
			};

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions LongDateTimeNoWeekFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(LONG_DATE_NO_WEEK),
				TimeFormat = ResourceString(LONG_TIME_FORMAT_KEY),
				CultureInfo = GetCultureInfo()
			};

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions LongDateTimeFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(LONG_DATE_FORMAT_KEY),
				TimeFormat = ResourceString(LONG_TIME_FORMAT_KEY),
				CultureInfo = GetCultureInfo()
			};

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions LongDateOnlyFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(LONG_DATE_FORMAT_KEY),
				TimeFormat = string.Empty,
				CultureInfo = GetCultureInfo()
			};

		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions DateTimeWithoutYearFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(SHORT_DATE_WITHOUT_YEAR_FORMAT_KEY),
				TimeFormat = ResourceString(TIME_FORMAT_KEY),
				CultureInfo = GetCultureInfo()
			};
		/// <summary>
		/// Uses the same date and time patterns as ShortDateTimeFormat, plus the restricted-from
		/// and restricted-till labels for range output.
		/// </summary>
		public WELRODOR.Utils.DateFormatting.DateRangeFormatOptions ShortDateRangeFormat =>
			new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
			{
				DateFormat = ResourceString(DATE_FORMAT_KEY),
				TimeFormat = ResourceString(TIME_FORMAT_KEY),
				ShortRangeFormatFromLabel = ResourceString(RESTRICTEDFROM),
				ShortRangeFormatToLabel = ResourceString(RESTRICTEDTO),
				CultureInfo = GetCultureInfo()
			};
	}
}
