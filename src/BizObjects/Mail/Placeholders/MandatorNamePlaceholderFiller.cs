using System;
using System.Collections.Generic;
using log4net;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling the name of a mandator,
	/// using a supplied mandator name.
	/// </summary>
	[ComVisible(true)]
	public class MandatorNamePlaceholderFiller : IPlaceholderFiller
	{
		private readonly string _mandatorName;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.MandatorName
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="mandatorName">
		/// The mandator's (or your own) name.
		/// </param>
		public MandatorNamePlaceholderFiller(string mandatorName)
		{
			// Empty is rejected as well as null, so the placeholder always gets a non-empty name
			// from this filler.
			if (String.IsNullOrEmpty(mandatorName))
			{
				throw new ArgumentException("'mandatorName' cannot be null or empty.", "mandatorName");
			}
			_mandatorName = mandatorName;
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
		/// using a supplied mandator name.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// This is the only key this filler writes. An existing MandatorName value in the
			// dictionary is replaced.
			placeholderValues[PlaceHolderKeys.MandatorName] = _mandatorName;
		}
	}
}
