/*
 * Pairs an item id with the target group ids excluded from recertification and a version number.
 */
using System.Collections.Generic;
using System;


namespace Veldabex.Core.DTO
{
	public class RecertificationExcludedTargetGroups
	{
		public Guid ItemId { get; set; }
		public List<int> TargetGroupIds { get; set; }
		public int Version { get; set; }
	}
}
