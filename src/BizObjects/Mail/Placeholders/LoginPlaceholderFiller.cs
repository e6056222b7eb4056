using System;
using System.Collections.Generic;
using Veldabex.BizObjects.Mail.ContextData;
using log4net;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling login placeholders using a private user or a user but not an active user.
	/// </summary>
	[ComVisible(true)]
	public class LoginPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IUser _context;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Username,
			PlaceHolderKeys.Password,
			PlaceHolderKeys.Lastname,
			PlaceHolderKeys.Firstname
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class LoginContext containing the data.
		/// </param>
		public LoginPlaceholderFiller(IUser context)
		{
			// Only null is checked. The user's fields are copied as they are, and empty ones are
			// dropped by the combiner.
			if (context == null)
			{
				throw new ArgumentNullException("context");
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
		/// using the login data of the user.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			placeholderValues[PlaceHolderKeys.Username] = _context.Username;
			// The password is written exactly as IUser.Password returns it. Nothing here formats
			// or changes it.
			placeholderValues[PlaceHolderKeys.Password] = _context.Password;
			// Lastname and Firstname are also written by other fillers. In the combiner all
			// fillers share one dictionary, so the filler that runs last sets the value.
			placeholderValues[PlaceHolderKeys.Lastname] = _context.Lastname;
			placeholderValues[PlaceHolderKeys.Firstname] = _context.Firstname;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(LoginPlaceholderFiller));
	}

	/// <summary>
	/// A class for filling login token placeholders using the supplied login data.
	/// </summary>
	[ComVisible(true)]
	public class LoginTokenPlaceholderFiller : IPlaceholderFiller
	{
		private readonly ILoginData _context;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Token,
			PlaceHolderKeys.TokenLifetime
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class LoginContext containing the data.
		/// </param>
		public LoginTokenPlaceholderFiller(ILoginData context)
		{
			// Only null is checked. TokenData is dereferenced in FillPlaceholders, so it must be
			// set before filling.
			if (context == null)
			{
				throw new ArgumentNullException("context");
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
		/// using the token data of the login.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			placeholderValues[PlaceHolderKeys.Token] = _context.TokenData.Token;
			// The lifetime is copied as a ready string. Its wording and units are decided by
			// whoever builds TokenData.
			placeholderValues[PlaceHolderKeys.TokenLifetime] = _context.TokenData.TokenLifetime;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(LoginTokenPlaceholderFiller));
	}
}
