/*
 * Bundles the criteria for an item search. Every constructor starts each filter at All. The
 * constructor chosen decides between a search for one user and a search over org units and target
 * groups.
 */
using System;
using System.Collections.Generic;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Filtering;

namespace Veldabex.Core.DTO.Filters
{
	public class SearchOptions
	{
		#region Constructors
		/// <summary>
		/// Constructor for default user searches.
		/// </summary>
		public SearchOptions(Int32 userId, bool optionMode = false)
		{
			Types = ItemType.All;
			Status = ItemsStatus.All;
			AssignmentMode = Assignment.All;
			Certificate = Certificate.All;
			// A user search leaves org units and target groups null and lets Area keep its default
			// value.
			OrgUnits = null;
			TargetGroups = null;
			UserId = userId;
			OptionMode = optionMode;
		}

		/// <summary>
		/// Constructor for admin tool/lms searches. 
		/// </summary>
		public SearchOptions(List<Guid> orgUnits, List<int> targetGroups,  bool optionMode = false)
		{
			Types = ItemType.All;
			Status = ItemsStatus.All;
			AssignmentMode = Assignment.All;
			Certificate = Certificate.All;
			OrgUnits = orgUnits;
			TargetGroups = targetGroups;
			// The admin form clears UserId and fixes Area to AdminTool; UserId and OptionMode have
			// private setters, so both stay as the constructor left them.
			UserId = null;
			Area = EducationCardArea.AdminTool;
			OptionMode = optionMode;
		}
		#endregion
		#region Properties

		public ItemType Types { get; set; }

		public ItemsStatus Status { get; set; }

		public Assignment AssignmentMode { get; set; }

		public Certificate Certificate { get; set; }

		public List<Guid> OrgUnits { get; set; }

		public bool OULeafManagersOnly { get; set; }

		public bool IsAuthorizedForAllTgsContent { get; set; }

		public List<int> TargetGroups { get; set; }

		public Int32? UserId { get; private set; }

		public EducationCardArea Area { get; set; }

		public bool OptionMode { get; private set; }

        public string GlobalFilter { get; set; }
        #endregion		
	}
}
