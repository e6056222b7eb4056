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
	public class ForumPlaceholderFiller : IPlaceholderFiller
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
			PlaceHolderKeys.Forumname,
			PlaceHolderKeys.ForumnameExternal,
			PlaceHolderKeys.EntrySubject,
			PlaceHolderKeys.EntryLinkExternal,
			PlaceHolderKeys.EntryText,
			PlaceHolderKeys.Author,
			PlaceHolderKeys.AuthorPhone,
			PlaceHolderKeys.AuthorMail
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class ForumContext containing the data.
		/// </param>
		public ForumPlaceholderFiller(IForumContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// Both users are required because FillPlaceholders reads AffectedUser for the name
			// fields and ExecutingUser for the author fields without checking them again.
			// EntryData and ForumData must also be set by the caller, since they are read without
			// a check.
			if (context.ExecutingUser == null || context.AffectedUser == null)
			{
				throw new ArgumentException("The executing user or affected user were null in the context.", "context");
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
			// Each key is set through the indexer, so a value already in the dictionary for the
			// same key is replaced rather than raising a duplicate-key error.
			placeholderValues[PlaceHolderKeys.Date] = _context.EntryData.CreatedDate;
			placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUser.Firstname;
			placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUser.Lastname;
			placeholderValues[PlaceHolderKeys.Forumname] = _context.ForumData.Name;
			placeholderValues[PlaceHolderKeys.ForumnameExternal] = _context.ForumData.ExternalName;
			placeholderValues[PlaceHolderKeys.EntrySubject] = _context.EntryData.Subject;
			placeholderValues[PlaceHolderKeys.EntryLinkExternal] = _context.EntryData.ExternalLink;
			placeholderValues[PlaceHolderKeys.EntryText] = _context.EntryData.Text;
			// The author fields come from the executing user, while first and last name come from
			// the affected user, so one mail can address one person and name another as author.
			placeholderValues[PlaceHolderKeys.Author] = _context.ExecutingUser.FullName;
			placeholderValues[PlaceHolderKeys.AuthorPhone] = _context.ExecutingUser.Phone;
			placeholderValues[PlaceHolderKeys.AuthorMail] = _context.ExecutingUser.Email;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(ForumPlaceholderFiller));
	}
}
