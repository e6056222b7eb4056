using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Users, target groups and assignments that the import of user target groups reads and writes
	/// (implemented by <see cref="BOUserTargetGroupImport"/> on the database).
	/// </summary>
	[ComVisible(true)]
	public interface IUserTargetGroupImportDataSource
	{
		List<UserTargetGroupDbRecord> GetUsersAndTargetGroupsByUserName(Guid mandatorId, List<string> userNames, int? defaultForLibrary = 0);

		List<MiniTargetGroupRecord> GetTargetGroupListForMandator(Guid mandatorId, int? defaultForLibrary = null);

		void CreateTargetGroup(string targetGroupTitle, Guid mandatorId, int ownerId);

		void RemoveUserFromTargetGroup(int userId, int targetGroupId, TgAssignmentType removingType, int? removingExecutedBy);

		void AssignUserToTargetGroup(int userId, int targetGroupId, TgAssignmentType addingType, int? addingExecutedBy);
	}
}
