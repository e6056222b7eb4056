using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// News placeholder filler.
	/// </summary>
	[ComVisible(true)]
	public class NewsPlaceholderFiller : IPlaceholderFiller
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(NewsPlaceholderFiller));
		private readonly INewsContext _context;
		/// <summary>
		/// Lists exactly the keys FillPlaceholders writes, one entry per assignment.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string> { PlaceHolderKeys.Headline, PlaceHolderKeys.Title, PlaceHolderKeys.Body, PlaceHolderKeys.Author, PlaceHolderKeys.Date, PlaceHolderKeys.Firstname, PlaceHolderKeys.Lastname };

		/// <summary>
		/// Initialises a new instance of the <see cref="NewsPlaceholderFiller"/> class.
		/// </summary>
		/// <param name="context">The news context.</param>
		/// <exception cref="ArgumentNullException">context</exception>
		/// <exception cref="ArgumentException">The affected user were null in the context.;context</exception>
		public NewsPlaceholderFiller(INewsContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			// Checked here because FillPlaceholders reads the affected user's first and last name
			// without a null check.
			if (context.AffectedUser == null)
			{
				throw new ArgumentException("The affected user were null in the context.", "context");
			}

			_context = context;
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
			// Every key is overwritten unconditionally, so Firstname and Lastname set earlier by
			// another filler are replaced by the affected user's names. Date receives ValidFrom.
			placeholderValues[PlaceHolderKeys.Headline] = _context.Headline;
			placeholderValues[PlaceHolderKeys.Title] = _context.Title;
			placeholderValues[PlaceHolderKeys.Body] = _context.Body;
			placeholderValues[PlaceHolderKeys.Author] = _context.Author;
			placeholderValues[PlaceHolderKeys.Date] = _context.ValidFrom;
			placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUser.Firstname;
			placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUser.Lastname;
		}
	}
}
