/*
 * Names the query parameters of the learner desktop's urls. They are const, so their values are
 * compiled into the code that uses them, and a change takes effect there only after that code is
 * rebuilt.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Names of the query parameters of the learner desktop's urls.
	/// </summary>
	[ComVisible(true)]
	public static class UrlParams
	{
		public const string Room = "room";
		public const string SubRoom = "subRoom";
		public const string Menu = "menu";
		public const string Iteration = "iteration";
		public const string MandatorId = "mandator_id";
		public const string Id = "id";
		/// <summary>
		/// Item, Module, EduOffer and TopicArea carry the suffix "_id" in their values but not in
		/// their names.
		/// </summary>
		public const string Item = "item_id";
		public const string ItemType = "itemType";
		public const string Module = "module_id";
		public const string EduOffer = "eduOffer_id";
		public const string TopicArea = "topicArea_id";
		public const string AutoStart = "autoStart";
		public const string ShowItems = "showItems";
		public const string NoBack = "noBack";
		public const string Mode = "mode";
	}
}
