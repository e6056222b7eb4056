using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Veldabex.BizObjects.ItemBooking;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A placholder combiner that combines a mail template with the appropriate
	/// <code>IPlaceholderFiller</code>.
	/// </summary>
	/// <typeparam name="TContext">
	/// The type of context that is used for placeholder filling.
	/// </typeparam>
	[ComVisible(true)]
	public class MessagePlaceholderCombiner<TContext> : IPlaceholderCombiner
	{
		private readonly TContext _context;
		private readonly IActionExecutingUser _executingUser;
		private readonly IPlaceholderFillerInitialiser<TContext> _placeholderFillerInitialiser;
		/// <summary>
		/// These are added to the checked set on every call, even when neither subject nor body
		/// contains them, so their values are always requested and copied.
		/// </summary>
		private readonly List<string> _signaturePlaceholderList = new List<string> { PlaceHolderKeys.User, PlaceHolderKeys.Firstname, PlaceHolderKeys.Lastname };
		/// <summary>
		/// Forced names apply to every later call on this instance and are never removed. Repeats
		/// are harmless because the Union drops them.
		/// </summary>
		private List<string> _forcedPlaceholders = new List<string>();

		// Cached fillers for messages with the same template
		// combination.
		private readonly Dictionary<string, List<IPlaceholderFiller>> _cachedFillers =
			new Dictionary<string, List<IPlaceholderFiller>>();

		/// <summary>
		/// This is kept apart from _cachedFillers because personalised fillers come from a
		/// different initialiser method. One shared cache would hand either kind to the other
		/// method.
		/// </summary>
		private readonly Dictionary<string, List<IPlaceholderFiller>> _cachedPersonalisedFillers =
			new Dictionary<string, List<IPlaceholderFiller>>();


		/// <summary>
		/// This captures the text between one pair of braces that contains no brace. For example,
		/// "Hi {Firstname}" captures "Firstname", "{{x}}" captures "x", and "{}" does not match.
		/// </summary>
		private static readonly Regex TemplateToken = new Regex(@"{([^}{]+?)}", RegexOptions.Compiled);

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// The context of the <code>TContext</code>, containing all the data that is used for filling
		/// the placeholders.
		/// </param>
		/// <param name="placeholderFillerInitialiser">
		/// A method that initialises all needed placeholder fillers for this context.
		/// </param>
		/// <param name="executingUser">
		/// The action executing user containing CWManager-specific rights, which can be used to look
		/// up resources etc.
		/// </param>
		public MessagePlaceholderCombiner(TContext context, IPlaceholderFillerInitialiser<TContext> placeholderFillerInitialiser, IActionExecutingUser executingUser)
		{
			_context = context;
			_executingUser = executingUser;
			_placeholderFillerInitialiser = placeholderFillerInitialiser;
		}

		/// <summary>
		/// Null and empty names are ignored. Forced names are not checked against the template's
		/// placeholder list.
		/// </summary>
		public void ForcePlaceholder(String placeholderName)
		{
			if (!String.IsNullOrEmpty(placeholderName))
				_forcedPlaceholders.Add(placeholderName);
		}

		/// <summary>
		/// Combines the message and the placeholders, filling the placeholders with the corresponding
		/// message data.
		/// </summary>
		/// <param name="messageSubjectTemplate">
		/// The message subject  to be used as a template.
		/// </param>
		/// <param name="messageBodyTemplate">
		/// The message body to be used as a template.
		/// </param>
		/// <param name="allTemplatePlaceholders">
		/// A list containing the placeholders that this message knows how to use as it was constructed
		/// from the database with all the possible placeholders.
		/// </param>
		/// <param name="placeholderData">
		/// The data from the template, this is used as a dictionary to determine which placeholders need
		/// to be filled and what their values should be, it is changed when this is done.
		/// </param>
		/// <param name="recipient"></param>
		public void CombineMessageAndPlaceholders(
			string messageSubjectTemplate, string messageBodyTemplate, List<string> allTemplatePlaceholders,
			Dictionary<string, string> placeholderData, MailRecipient recipient)
		{
			// The cache key is subject plus body joined. The fillers for a template are created on
			// its first call, so placeholders forced after that get no new filler for it.
			string messageTemplateData = messageSubjectTemplate + messageBodyTemplate;
			// Union keeps first-seen order and drops exact, case-sensitive duplicates.
			var checkedPlaceholders = MessagePlaceholderCombiner<TContext>.ExtractUsedTemplatePlaceholders(messageSubjectTemplate, allTemplatePlaceholders)
				.Union(MessagePlaceholderCombiner<TContext>.ExtractUsedTemplatePlaceholders(messageBodyTemplate, allTemplatePlaceholders))
				.Union(_signaturePlaceholderList)
				.Union(_forcedPlaceholders)
				.ToList();

			List<IPlaceholderFiller> placeholderFillers;
			// Cached fillers are reused for every recipient of the same template. A filler must
			// take recipient data from the recipient argument, not keep it between calls.
			if (!_cachedFillers.TryGetValue(messageTemplateData, out placeholderFillers))
			{
				// Initialise the fillers for this context.
				_cachedFillers[messageTemplateData] = placeholderFillers =
					_placeholderFillerInitialiser.InitialiseFillers(checkedPlaceholders, _context, _executingUser);
			}

			// Fillers write into this fresh dictionary in list order, and a later filler replaces
			// an earlier one's value for the same key.
			Dictionary<string, string> mlResultDictionary = new Dictionary<string, string>();

			// Populate the result dictionary
			foreach (IPlaceholderFiller pf in placeholderFillers)
			{
				// Fill the placeholders with values from the filler.
				pf.FillPlaceholders(mlResultDictionary, recipient);
			}

			foreach (string placeholder in checkedPlaceholders)
			{
				// Only checked placeholders with non-empty values reach placeholderData. Other
				// keys a filler writes are dropped, and an empty value keeps the existing entry.
				if (mlResultDictionary.Keys.Contains(placeholder) && !String.IsNullOrEmpty(mlResultDictionary[placeholder]))
				{
					placeholderData[placeholder] = mlResultDictionary[placeholder];
				}
			}
		}

		/// <summary>
		/// This works like CombineMessageAndPlaceholders but uses personalised fillers and its own
		/// cache. It also carries over an existing User value and applies
		/// forcedPlaceholderDictionary last.
		/// </summary>
		public void CombineMessageAndPersonalisedPlaceholders(
			string messageSubjectTemplate, string messageBodyTemplate, List<string> allTemplatePlaceholders,
			Dictionary<string, string> placeholderData, MailRecipient recipient, Dictionary<string, string> forcedPlaceholderDictionary = null)
		{
			string messageTemplateData = messageSubjectTemplate + messageBodyTemplate;
			var checkedPlaceholders = MessagePlaceholderCombiner<TContext>.ExtractUsedTemplatePlaceholders(messageSubjectTemplate, allTemplatePlaceholders)
				.Union(MessagePlaceholderCombiner<TContext>.ExtractUsedTemplatePlaceholders(messageBodyTemplate, allTemplatePlaceholders))
				.Union(_signaturePlaceholderList)
				.Union(_forcedPlaceholders)
				.ToList();

			List<IPlaceholderFiller> placeholderFillers;
			if (!_cachedPersonalisedFillers.TryGetValue(messageTemplateData, out placeholderFillers))
			{
				// Initialise the fillers for this context.
				_cachedPersonalisedFillers[messageTemplateData] = placeholderFillers =
					_placeholderFillerInitialiser.InitialisePersonalisedFillers(checkedPlaceholders, _context);
			}

			Dictionary<string, string> mlResultDictionary = new Dictionary<string, string>();

			// A non-empty User value already in placeholderData is seeded first, so it is kept
			// unless a filler such as ModuleNotificationPlaceholderFiller writes User again.
			if (placeholderData.Keys.Contains(PlaceHolderKeys.User) && !String.IsNullOrEmpty(placeholderData[PlaceHolderKeys.User]))
			{
				mlResultDictionary[PlaceHolderKeys.User] = placeholderData[PlaceHolderKeys.User];
			}

			// Populate the result dictionary
			foreach (IPlaceholderFiller pf in placeholderFillers)
			{
				// Fill the placeholders with values from the filler.
				pf.FillPlaceholders(mlResultDictionary, recipient);
			}

			foreach (string placeholder in checkedPlaceholders)
			{
				if (mlResultDictionary.Keys.Contains(placeholder) && !String.IsNullOrEmpty(mlResultDictionary[placeholder]))
				{
					placeholderData[placeholder] = mlResultDictionary[placeholder];
				}
			}

			// Set all the forced placeholders to their values as specified in the forcedPlaceholderDictionary ( If it was given)
			if (forcedPlaceholderDictionary != null)
			{
				// Forced values are applied after the filler results and win over them, even when
				// empty. Only keys already present in placeholderData are set, and other keys are
				// ignored.
				foreach (string forcedPlaceholder in forcedPlaceholderDictionary.Keys)
				{
					if (placeholderData.ContainsKey(forcedPlaceholder))
					{
						placeholderData[forcedPlaceholder] = forcedPlaceholderDictionary[forcedPlaceholder];
					}
				}
			}
			
		}

		/// <summary>
		/// Extract the names of the template placeholders that are used in the specified template.
		/// This determines for which placeholders we need specific fillers, since otherwise
		/// this will take a long time to initialise.
		/// </summary>
		/// <param name="templateContents">
		/// The template contents to check.
		/// </param>
		/// <param name="allPossiblePlaceholders">
		/// The list of placeholders that are allowed, the placeholders in the template not existing in this
		/// list will not be evaluated.
		/// </param>
		/// <returns>
		/// The placeholders as a list of strings.
		/// </returns>
		private static List<string> ExtractUsedTemplatePlaceholders(string templateContents,
			List<string> allPossiblePlaceholders)
		{
			List<string> placeholders = new List<string>();

			// A null or empty subject or body contributes no placeholders. The other part is still
			// scanned.
			if (string.IsNullOrEmpty(templateContents))
			{
				return placeholders; // No contents.
			}

			// determine all placeholders in the template
			var matches = TemplateToken.Matches(templateContents);
			for (int i = 0; i < matches.Count; i++)
			{
				// Names match case-insensitively, but the spelling from allPossiblePlaceholders is
				// returned. For example, "{FIRSTNAME}" yields "Firstname" if the list spells it
				// that way.
				if (matches[i].Groups.Count == 2 &&
					allPossiblePlaceholders.Contains(matches[i].Groups[1].Value, StringComparer.InvariantCultureIgnoreCase))
				{
					// A placeholder used twice in the template is added twice here. The callers'
					// Union removes the repeat.
					placeholders.Add(allPossiblePlaceholders.First(p => string.Equals(p, matches[i].Groups[1].Value, StringComparison.InvariantCultureIgnoreCase)));
				}
			}

			return placeholders;
		}
	}
}
