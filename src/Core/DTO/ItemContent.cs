/*
 * Describes the stored content file of one item version within a mandator: its name, size as a
 * long, checksum string and content-type folder.
 */
using System;


namespace Veldabex.Core.DTO
{
	public class ItemContent
	{
		public Guid ItemId { get; set; }
		public int Version { get; set; }
		public string Name { get; set; }
		public long Size { get; set; }
		public string Checksum { get; set; }
		public string ContentTypeFolder { get; set; }
		public Guid MandatorId { get; set; }
	}
}
