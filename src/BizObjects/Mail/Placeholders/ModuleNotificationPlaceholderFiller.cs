using System;
using System.Collections.Generic;
using Veldabex.BizObjects.Mail.ContextData;
using log4net;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling module notification placeholders,
	/// using a module notification context containing the modules
	/// and a user View Model.
	/// </summary>
	[ComVisible(true)]
	public class ModuleNotificationPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IModuleNotificationContext _context;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.User,
			PlaceHolderKeys.Module,
			PlaceHolderKeys.Lastname,
			PlaceHolderKeys.Firstname,
			PlaceHolderKeys.ItemAvailableFrom,
			PlaceHolderKeys.ItemAvailableTo,
			PlaceHolderKeys.ModuleItemsStatusList,
			PlaceHolderKeys.ModuleItems
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class ModuleNotificationContext containing the data.
		/// </param>
		public ModuleNotificationPlaceholderFiller(IModuleNotificationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// The UserId check is what lets FillPlaceholders cast it to int without failing.
			// AffectedUser, read later, is not checked here.
			if (context.AffectedUserDetails == null || context.AffectedUserDetails.UserId == null)
			{
				throw new ArgumentNullException("Data for the affected user is not provided for the ModuleNotificationPlaceholderFiller");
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
		/// using a predefined module notification context and module View Model.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// The cast relies on the constructor check that UserId is not null.
			var userId = (int)_context.AffectedUserDetails.UserId;
			// The loaded user is used only to look up the "unknown" text. It is still loaded on
			// every call.
			AppUser user = AppUser.Get(userId, false);
			// The fallback applies only when both names are empty. With first name "Ann" and an
			// empty last name, the value is "Ann " with a trailing space.
			if (string.IsNullOrEmpty(_context.AffectedUserDetails.FirstName) && string.IsNullOrEmpty(_context.AffectedUserDetails.LastName))
			{
				placeholderValues[PlaceHolderKeys.User] = user.ResourceString("AdminTool.General.Unknown");
			}
			else
			{
				placeholderValues[PlaceHolderKeys.User] = string.Format("{0} {1}", _context.AffectedUserDetails.FirstName, _context.AffectedUserDetails.LastName);
			}
			placeholderValues[PlaceHolderKeys.Module] = _context.Module;
			// Firstname and Lastname come from AffectedUser, while User comes from
			// AffectedUserDetails, so the two can show different values.
			placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUser.Firstname;
			placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUser.Lastname;
			placeholderValues[PlaceHolderKeys.ItemAvailableFrom] = _context.ItemAvailableFrom;
			placeholderValues[PlaceHolderKeys.ItemAvailableTo] = _context.ItemAvailableTo;
			placeholderValues[PlaceHolderKeys.ModuleItemsStatusList] = _context.ModuleItemsStatusList;
			// Module items are rendered with plain-text line separators for AffectedUser's ID,
			// within the context's mandator and module.
			placeholderValues[PlaceHolderKeys.ModuleItems] = BOModules.Instance.FillModuleItemsPlaceholder(_context.MandatorId,
				_context.ModuleId, _context.AffectedUser.UserId, Veldabex.Core.Enums.MailTemplate.LineSeparator.PlainText);
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(ModuleNotificationPlaceholderFiller));
	}
}
