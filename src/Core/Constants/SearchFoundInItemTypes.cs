/*
 * Holds a starting set of ten item types in a HashSet, so other code can test whether a type is
 * supported with a constant-time lookup.
 */
using System.Collections.Generic;
using Veldabex.Core.Enums;

namespace Veldabex.Core.Constants
{
	public static class SearchFoundInItemTypes
	{
		public static HashSet<ItemType> ItemTypesSupported = new HashSet<ItemType>()
		{
			ItemType.Document,
			ItemType.EduOffer,
			ItemType.Link,
			ItemType.Module,
			ItemType.Poll,
			ItemType.Test,
			ItemType.Theme,
			ItemType.Training,
			ItemType.TrainingTitle,
			ItemType.Video,
		};
	}
}
