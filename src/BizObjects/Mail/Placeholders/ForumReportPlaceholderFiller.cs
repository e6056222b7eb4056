using System;
using System.Collections.Generic;
using Veldabex.BizObjects.Mail.ContextData;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling in forum placeholders,
	/// using a provided Forum View Model and User View Model.
	/// </summary>
	[ComVisible(true)]
	public class ForumReportPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IForumContext _context;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Date,
			PlaceHolderKeys.Firstname,
			PlaceHolderKeys.Lastname,
			PlaceHolderKeys.Details,
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class ForumContext containing the data.
		/// </param>
		public ForumReportPlaceholderFiller(IForumContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// Only the affected user is required here, because this filler writes no author
			// fields.
			if (context.AffectedUser == null)
			{
				throw new ArgumentException("The affected user is null in the context.", "context");
			}
			_context = context;
		}

		/// <summary>
		/// A list of placeholders that this can fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		/// <summary>
		/// Fill the placeholders with the actual values
		/// using a predefined forum and user View Model.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// EntryData is still read for the date, so the context must carry entry data even for
			// a report.
			placeholderValues[PlaceHolderKeys.Date] = _context.EntryData.CreatedDate;
			placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUser.Firstname;
			placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUser.Lastname;
			// Details is copied as it is. A null or empty value is dropped by the combiner, which
			// leaves the placeholder's existing value in place.
			placeholderValues[PlaceHolderKeys.Details] = _context.Details;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(ForumReportPlaceholderFiller));
	}
}
