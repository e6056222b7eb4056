/*
 * Creates placeholder fillers from a template's placeholders and a context of type T. The plain
 * variant also needs the executing user, while the personalised variant does not.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	[ComVisible(true)]
	public interface IPlaceholderFillerInitialiser<T>
	{
		List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, T context, IActionExecutingUser executingUser);

		List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, T context);
	}
}
