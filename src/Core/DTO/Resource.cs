/*
 * A single text tied to an id and a language id.
 */
using System;

namespace Veldabex.Core.DTO
{
	public class Resource
	{
		public Guid Id { get; set; }
		public int Language_id { get; set; }
		public string Text { get; set; }
	}
}
