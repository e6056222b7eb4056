/*
 * Describes the structure of a theme as rows keyed by int within a theme version. Each row is a
 * node with a parent link, title, identifier, href, sort order and int-valued flags.
 */
using System.Collections.Generic;
using System;


namespace Veldabex.Core.DTO
{
	public class ThemeStructure
	{
		public Guid Theme_id { get; set; }
		public int Version { get; set; }
		/// <summary>
		/// Keyed by an int that is separate from each row's Guid Id.
		/// </summary>
		public Dictionary<int, ThemeStructureRow> Rows { get; set; }
	}

	public class ThemeStructureRow
	{
		public Guid Id { get; set; }
		public int Version { get; set; }
		public Guid theme_id { get; set; }
		/// <summary>
		/// Rows link upward through this nullable id, so the dictionary can represent a tree.
		/// </summary>
		public Guid? parent_id { get; set; }
		public string title { get; set; }
		public string identifier { get; set; }
		/// <summary>
		/// These flags are ints rather than bools.
		/// </summary>
		public int visible { get; set; }
		public string href { get; set; }
		public int sortOrder { get; set; }
		public int countVisibleChildren { get; set; }
		public int trackable { get; set; }
		public int masteryscore { get; set; }
		public int isExam { get; set; }
		public int isExercise { get; set; }
	}
}
