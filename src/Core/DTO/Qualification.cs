/*
 * Data holder for a qualification, holding its required times, period settings, assigned target
 * groups, assigned items and exchangers.
 */
using System.Collections.Generic;
using System;


namespace Veldabex.Core.DTO
{
	public class Qualification
	{
		public Guid Id { get;  set; }
		public int Version { get;  set; }
		public string CodeKey { get; set; }
		public int MinTime { get; set; }
		public int MinTimeYearly { get; set; }
		public int QualificationPeriodMonths { get; set; }
		public int RollingPeriodMonths { get; set; }
		public byte QualificationPeriodBeginning { get; set; }
		public bool SaveEducationTimeFromTransitionalYear { get; set; }
        public bool UserQualificationPeriodsStarted { get; set; }
        /// <summary>
        /// None of the collections has an initializer, so each one is null until a caller assigns
        /// it.
        /// </summary>
        public List<int> AssignedTargetGroups { get; set; }
        public Dictionary<Guid, string> ItemsAssigned { get; set; }
		public Dictionary<string, bool> Exchangers { get; set; }
	}
}
