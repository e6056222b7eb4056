/*
 * Pairs a qualification id with a list of target group ids and a version number.
 */
using System.Collections.Generic;
using System;


namespace Veldabex.Core.DTO
{
	public class QualificationTargetGroups
	{
		public Guid QualificationId { get; set; }
		public List<int> TargetGroups { get; set; }
		public int Version { get; set; }
	}
}
