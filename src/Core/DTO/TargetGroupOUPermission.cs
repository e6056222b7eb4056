/*
 * Maps Guid keys to int permission values for one target group versioning id, with a version
 * number.
 */
using System.Collections.Generic;
using System;


namespace Veldabex.Core.DTO
{
	public class TargetGroupOUPermission
	{
		public Guid TargetGroupVersioningId { get; set; }
		public Dictionary<Guid, int> Permissions { get; set; }
		public int Version { get; set; }
	}
}
