/*
 * Pairs a qualification id with the ids of its assigned items and a version number.
 */
using System.Collections.Generic;
using System;


namespace Veldabex.Core.DTO
{
	public class QualificationItems
	{
		public Guid QualificationId { get; set; }
		public List<Guid> AssignedItems { get; set; }
		public int Version { get; set; }
	}
}
