/*
 * Data holder for a versioned URL link within a mandator, optionally placed in a category.
 */
using System;

namespace Veldabex.Core.DTO
{
	public class Link
	{
		public Guid Id { get; set; }
		public Guid MandatorId { get; set; }
		public Guid? CategoryId { get; set; }
		public string Url { get; set; }
		public int Version { get; set; }
	}
}
