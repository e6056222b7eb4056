using System;
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling qualification notification placeholders,
	/// using a qualification notification context containing the relevant information about the 
	/// affected qualifications.
	/// </summary>
	class QualificationNotificationPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IQualificationNotificationContext _context;
		private readonly IActionExecutingUser _executingUser;

		/// <summary>
		/// A list of placeholders that this can fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.ActualYearlyStatus,
			PlaceHolderKeys.TargetYearlyStatus,
			PlaceHolderKeys.QualificationCurrentMinTime,
			PlaceHolderKeys.DeltaEducationTime,
			PlaceHolderKeys.CurrentYear,
			PlaceHolderKeys.FollowingYear,
			PlaceHolderKeys.Qualification,
			PlaceHolderKeys.InternalID,
			PlaceHolderKeys.Manager
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class IQualificationNotificationContext containing the data.
		/// </param>
		public QualificationNotificationPlaceholderFiller(IQualificationNotificationContext context)
		{
			// Only null is checked. The context values are copied as they are, and null or empty
			// ones are dropped by the combiner.
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			_context = context;
			_executingUser = new ActionExecutingUser();
		}

		/// <summary>
		/// This fills the qualification values straight from the context. Only CurrentYear and
		/// FollowingYear are converted, and FollowingYear is not derived from CurrentYear here.
		/// </summary>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// Determine required data.
			var mandator = BOMandator.GetMandator(_context.MandatorId);

			placeholderValues[PlaceHolderKeys.ActualYearlyStatus] = _context.ActualYearlyStatus;
			placeholderValues[PlaceHolderKeys.TargetYearlyStatus] = _context.TargetYearlyStatus;
			placeholderValues[PlaceHolderKeys.QualificationCurrentMinTime] = _context.QualificationCurrentMinTime;
			placeholderValues[PlaceHolderKeys.DeltaEducationTime] = _context.DeltaEducationTime;
			// These two are converted with ToString, so the context holds them as non-string
			// values.
			placeholderValues[PlaceHolderKeys.CurrentYear] = _context.CurrentYear.ToString();
			placeholderValues[PlaceHolderKeys.FollowingYear] = _context.FollowingYear.ToString();
			placeholderValues[PlaceHolderKeys.Qualification] = _context.Qualification;
			placeholderValues[PlaceHolderKeys.InternalID] = _context.InternalID;
			// Manager is copied as a ready string. This filler does no lookup of its own.
			placeholderValues[PlaceHolderKeys.Manager] = _context.Manager;
		}
	}
}
