/*
 * Computes and applies a bulk import of user-to-target-group assignments for one mandator.
 * CalculateImportResult first drops the titles of groups returned for defaultForLibrary 1 from the
 * import records, which changes the model in place. It then merges the database rows for the
 * imported login names with the imported titles into per-user result records, counts the planned
 * removals and assignments, and lists the titles that have no group yet. ExecuteImport works from
 * the result stored on the model: it creates the listed groups, reads the group list again to turn
 * titles into ids, and then removes and assigns groups for each user according to the update mode.
 * The class also implements the data source interface over stored procedures and other business
 * objects, so the import methods can be given this class or another source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using log4net;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	[ComVisible(true)]
	public class BOUserTargetGroupImport : IUserTargetGroupImportDataSource
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(BOUserTargetGroupImport));

		/// <summary>
		/// The steps must run in this order: filtering has to happen before populating, because
		/// populating copies the import titles into the result records.
		/// </summary>
		public UserTargetGroupImportResult CalculateImportResult(IUserTargetGroupImportDataSource importDataSource, UserTargetGroupImportModel importModel, Guid mandatorId)
		{
			UserTargetGroupImportResult result = new UserTargetGroupImportResult();
			FilterImportTargetGroups(importDataSource, importModel, mandatorId);
			
			// Keyed case-insensitively by title; if two groups share a title ignoring case, the
			// last one read wins.
			var existingTargetGroups = importDataSource.GetTargetGroupListForMandator(mandatorId).GroupBy(mtg => mtg.TargetGroupTitle, StringComparer.CurrentCultureIgnoreCase).ToDictionary(g => g.Key, g => g.Last(), StringComparer.CurrentCultureIgnoreCase);
			
			PopulateResultsFromDataSource(importDataSource, importModel, mandatorId, result);
			
			CalculateAssignmentRemovalCounts(importModel, result);

			// Only users found in the database contribute new titles; entries whose title matches
			// an existing group are not listed, even when the user is not yet assigned to it.
			foreach (string tg in result.Users.Where(u => u.UserId.HasValue).SelectMany(u => u.TargetGroups).Distinct().Where(tg => !existingTargetGroups.ContainsKey(tg.TargetGroupTitle)).Select(tg => tg.TargetGroupTitle))
			{
				result.NewTargetGroups.Add(tg);
			}

			return result;
		}

		/// <summary>
		/// Redmine #127347 Nicht vorhandene Zielgruppen bei Import nicht ignorieren, sondern für alle Zielgruppen anlegen
		/// </summary>
		public bool ExecuteImport(IUserTargetGroupImportDataSource importDataSource, Guid mandatorId, AppUser executingUser, UserTargetGroupImportModel importModel)
		{
			if (importDataSource == null)
			{
				throw new ArgumentNullException("importDataSource");
			}
			if (executingUser == null)
			{
				throw new ArgumentNullException("executingUser");
			}
			if (importModel == null)
			{
				throw new ArgumentNullException("importModel");
			}

			// The result is not recalculated here, so the caller must have stored a result from
			// CalculateImportResult on the model beforehand.
			UserTargetGroupImportResult result = importModel.ImportResult;

			executingUser.LogAction(EnumAction.ActImportUserTargetGroups, "Beginning import of user target groups");
			StopWatch stopWatch = new StopWatch();

			// New groups are saved as the mandator's script user, not as the executing user.
			var scriptUserId = BOMandator.GetMandator(mandatorId).ScriptUser.UserId;
			foreach (string newTargetGroup in result.NewTargetGroups)
			{
				importDataSource.CreateTargetGroup(newTargetGroup, mandatorId, scriptUserId);
				Log.InfoFormat("User '{0}' created new target group '{1}' for mandator '{2}'", executingUser.LogonName, newTargetGroup, mandatorId);
			}

			// The list is read again after the groups are created so the new titles resolve to
			// ids; with the earlier list, the lookup below would throw KeyNotFoundException for
			// them.
			var allMandatorTargetGroups = importDataSource.GetTargetGroupListForMandator(mandatorId).GroupBy(mtg => mtg.TargetGroupTitle, StringComparer.CurrentCultureIgnoreCase).ToDictionary(g => g.Key, g => g.Last(), StringComparer.CurrentCultureIgnoreCase);
			
			foreach (UserTargetGroupResultRecord resultUser in result.Users.Where(u => u.UserId.HasValue))
			{
				UserTargetGroupImportRecord importRecord = importModel.ImportRecords[resultUser.LoginName];

				// Removals run before assignments for each user.
				foreach (MiniTargetGroupRecord tgToRemove in GetGroupsToRemove(importModel.UpdateMode, resultUser.TargetGroups, importRecord.TargetGroupTitles))
				{
					importDataSource.RemoveUserFromTargetGroup(resultUser.UserId.Value, tgToRemove.TargetGroupId.Value, TgAssignmentType.Manual, executingUser.UserId);
					Log.InfoFormat("User '{0}' removed assignment between user with login '{1}' and target group '{2}' for mandator '{3}'", executingUser.LogonName, resultUser.LoginName, tgToRemove.TargetGroupTitle, mandatorId);
				}

				// Entries without an id are imported titles the user is not yet assigned to. Their
				// id is taken from the refreshed dictionary by title; for example, an imported
				// "Sales" with no id assigns the id now listed for "Sales".
				foreach (int? tgIdToAssign in resultUser.TargetGroups.Where(tg => !tg.TargetGroupId.HasValue).Select(tg => allMandatorTargetGroups[tg.TargetGroupTitle].TargetGroupId))
				{
					importDataSource.AssignUserToTargetGroup(resultUser.UserId.Value, tgIdToAssign.Value, TgAssignmentType.Manual, executingUser.UserId);
					Log.InfoFormat("User '{0}' created assignment between user with login '{1}' and target group '{2}' for mandator '{3}'", executingUser.LogonName, resultUser.LoginName, tgIdToAssign, mandatorId);
				}

				// The flag comes from the import record, so for a flagged user every flagged group
				// in the list is applied, including groups the user already had.
				if (importModel.UpdateMode == TargetGroupUpdateMode.AppendAndAssignManager)
				{
					foreach (int? managerTgId in resultUser.TargetGroups.Where(tg => tg.TargetGroupManager).Select(tg => allMandatorTargetGroups[tg.TargetGroupTitle].TargetGroupId))
					{
						if (managerTgId.HasValue)
						{
							BOTargetGroup.ApplyAuthorizedUserToTargetGroup(resultUser.UserId.Value, managerTgId.Value, false);
							Log.InfoFormat("User '{0}' with login '{1}' assigned as targetGroupManager target group '{2}' for mandator '{3}'", executingUser.LogonName, resultUser.LoginName, managerTgId, mandatorId);
						}
					}
				}
			}

			executingUser.LogAction(EnumAction.ActImportUserTargetGroups, "Finished import of user target groups", stopWatch.TimeTaken);

			return true;
		}
		
		/// <summary>
		/// Shows the user's list after removals, compared by title. For example, with mode
		/// AppendAndRemoveAll, groups A and B already assigned, new group C and import titles [B,
		/// C], the preview is "B, C".
		/// </summary>
		public string GetPreviewTargetGroupListForUser(UserTargetGroupResultRecord resultUser, UserTargetGroupImportModel importModel)
		{
			UserTargetGroupImportRecord importRecord = importModel.ImportRecords[resultUser.LoginName];
			return string.Join(", ", resultUser.TargetGroups.Except(GetGroupsToRemove(importModel.UpdateMode, resultUser.TargetGroups, importRecord.TargetGroupTitles), MiniTargetGroupRecord.TitleComparer).Select(mtg => mtg.TargetGroupTitle));
		}

		#region IUserTargetGroupImportDataSource

		/// <summary>
		/// Each row becomes one record. A group is attached only when targetGroupId is non-null;
		/// otherwise the record carries a null group. The default of 0 is sent as TinyInt, and a
		/// null value leaves the parameter out.
		/// </summary>
		public List<UserTargetGroupDbRecord> GetUsersAndTargetGroupsByUserName(Guid mandatorId, List<string> userNames, int? defaultForLibrary = 0)
		{
			List<SqlParameter> sqlParameterList = new List<SqlParameter>
			{
				new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId },
				DbUtil.Param("@userNames", userNames)
			};

			if (defaultForLibrary != null)
			{
				sqlParameterList.Add(new SqlParameter("@defaultForLibrary", SqlDbType.TinyInt) { Value = defaultForLibrary.Value });
			}

			DataSet dataSet;
			using (var dataAccess = new DbAccess())
			{
				dataAccess.GetDataSetRows(out dataSet, "sp_GetUsersAndTargetGroupsByUserName", sqlParameterList);
			}
			List<UserTargetGroupDbRecord> result = new List<UserTargetGroupDbRecord>();

			foreach (DataRow dataRow in dataSet.Tables[0].Rows)
			{
				MiniTargetGroupRecord targetGroup = null;

				var targetGroupId = dataRow.Field<int?>("targetGroupId");
				if (targetGroupId.HasValue)
				{
					targetGroup = new MiniTargetGroupRecord(targetGroupId, dataRow.Field<string>("targetGroupTitle"), dataRow.Field<Guid?>("rule_id"));
				}

				result.Add(new UserTargetGroupDbRecord(dataRow.Field<int?>("intUserCn"), dataRow.Field<string>("loginName"), dataRow.Field<string>("userFirstName"), dataRow.Field<string>("userLastName"), targetGroup));
			}

			return result;
		}

		/// <summary>
		/// A null defaultForLibrary sends no filter parameter. Rule ids are always null in these
		/// records, so the list cannot tell rule-based groups apart.
		/// </summary>
		public List<MiniTargetGroupRecord> GetTargetGroupListForMandator(Guid mandatorId, int? defaultForLibrary = null)
		{
			List<SqlParameter> sqlParameterList = new List<SqlParameter>
			{
				new SqlParameter("@MandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId },
			};

			if (defaultForLibrary != null)
			{
				sqlParameterList.Add(new SqlParameter("@defaultForLibrary", SqlDbType.Int) { Value = defaultForLibrary.Value });
			}

			DataSet dataSet;
			using (var dataAccess = new DbAccess())
			{
				dataAccess.GetDataSetRows(out dataSet, "sp_GetAllTargetGroupsForMandator", sqlParameterList);
			}
			List<MiniTargetGroupRecord> result = new List<MiniTargetGroupRecord>();

			foreach (DataRow dataRow in dataSet.Tables[0].Rows)
			{
				result.Add(new MiniTargetGroupRecord(dataRow.Field<Int32>("id"), dataRow.Field<string>("title"), null));
			}

			return result;
		}

		/// <summary>
		/// The group is created with an empty learner title and description and saved as the given
		/// owner.
		/// </summary>
		public void CreateTargetGroup(string targetGroupTitle, Guid mandatorId, int ownerId)
		{
			TargetGroupModel model = new TargetGroupModel(BOMandator.GetMandator(mandatorId))
			{
				Title = targetGroupTitle,
				TitleForLearners = string.Empty,
				Description = string.Empty
			};

			model.Save(AppUser.Get(ownerId));
		}

		public void RemoveUserFromTargetGroup(int userId, int targetGroupId, TgAssignmentType removingType, int? removingExecutedBy)
		{
			BOTargetGroup.RemoveUserFromTargetGroup(userId, targetGroupId, removingType, removingExecutedBy);
		}

		public void AssignUserToTargetGroup(int userId, int targetGroupId, TgAssignmentType addingType, int? addingExecutedBy)
		{
			BOUser.AssignZielgruppe(userId, targetGroupId, addingType, addingExecutedBy);
		}

		#endregion

		#region private helpers

		/// <summary>
		/// Redmine #127353 Regelbasierte Zielgruppen bei User-Import der Zielgruppen unterdrücken
		/// </summary>
		private static void FilterImportTargetGroups(IUserTargetGroupImportDataSource importDataSource, UserTargetGroupImportModel importModel, Guid mandatorId)
		{
			// The titles of groups returned for defaultForLibrary 1 are removed,
			// case-insensitively, from the title list of every import record in place.
			List<string> internalTargetGroupTitles = importDataSource.GetTargetGroupListForMandator(mandatorId, 1).Select(mtg => mtg.TargetGroupTitle).ToList();
			
			foreach (UserTargetGroupImportRecord importRecord in importModel.ImportRecords.Values)
			{
				importRecord.TargetGroupTitles.RemoveAll(tgTitle => internalTargetGroupTitles.Contains(tgTitle, StringComparer.CurrentCultureIgnoreCase));
			}
		}
		
		private static void PopulateResultsFromDataSource(IUserTargetGroupImportDataSource importDataSource, UserTargetGroupImportModel importModel, Guid mandatorId, UserTargetGroupImportResult result)
		{
			// The database rows cover the imported login names, and each row's LoginName must
			// match a key of ImportRecords, or the indexer below throws.
			foreach (UserTargetGroupDbRecord dbRecord in importDataSource.GetUsersAndTargetGroupsByUserName(mandatorId, importModel.ImportRecords.Keys.ToList(), 0))
			{
				UserTargetGroupImportRecord importRecord = importModel.ImportRecords[dbRecord.LoginName];

				UserTargetGroupResultRecord resultUserRecord;

				// A row without a user id gets its own result record built from the import data,
				// with no deduplication, and takes no part in removals or assignments.
				if (dbRecord.UserId == null)
				{
					resultUserRecord = new UserTargetGroupResultRecord(importRecord);
					AddImportTargetGroupsToUserResult(resultUserRecord, importRecord);
					result.Users.Add(resultUserRecord);
					continue;
				}

				// A user can appear in several rows, one per group; the first row creates the
				// record and adds the imported titles, and later rows only merge groups.
				resultUserRecord = result.Users.Find(ur => ur.UserId == dbRecord.UserId);

				if (resultUserRecord == null)
				{
					resultUserRecord = new UserTargetGroupResultRecord(dbRecord);
					AddImportTargetGroupsToUserResult(resultUserRecord, importRecord);
					result.Users.Add(resultUserRecord);
				}

				if (dbRecord.TargetGroup == null)
				{
					continue;
				}

				// When the database group matches an imported title, the entry gets its id and
				// rule id, which marks it as already assigned, so it is not counted or assigned
				// again.
				MiniTargetGroupRecord targetGroupRecord = resultUserRecord.TargetGroups.SingleOrDefault(mtg => MiniTargetGroupRecord.TitleComparer.Equals(mtg, new MiniTargetGroupRecord(dbRecord.TargetGroup.TargetGroupTitle)));
				if (targetGroupRecord != null)
				{
					targetGroupRecord.TargetGroupId = dbRecord.TargetGroup.TargetGroupId;
					targetGroupRecord.TargetGroupManager = importRecord.TargetGroupManager;
					targetGroupRecord.RuleId = dbRecord.TargetGroup.RuleId;
				}
				else
				{
					// A group found only in the database is added as it is; it has an id, so it
					// can later be chosen for removal.
					resultUserRecord.TargetGroups.Add(dbRecord.TargetGroup);
				}
			}
		}

		/// <summary>
		/// Only users found in the database are counted, matching the users ExecuteImport
		/// processes.
		/// </summary>
		private static void CalculateAssignmentRemovalCounts(UserTargetGroupImportModel importModel, UserTargetGroupImportResult result)
		{
			foreach (UserTargetGroupResultRecord resultUser in result.Users.Where(u => u.UserId.HasValue))
			{
				UserTargetGroupImportRecord importRecord = importModel.ImportRecords[resultUser.LoginName];

				// The counts use the same rules as ExecuteImport: removals come from
				// GetGroupsToRemove, and assignments are entries without an id.
				result.TargetGroupRemovalCount += GetGroupsToRemove(importModel.UpdateMode, resultUser.TargetGroups, importRecord.TargetGroupTitles).Count();
				result.TargetGroupAssignmentCount += resultUser.TargetGroups.Count(tg => !tg.TargetGroupId.HasValue);
			}
		}

		/// <summary>
		/// Returns a lazy sequence. Only entries with an id, meaning groups currently assigned,
		/// whose title is not in the import list are removed. That check uses List.Contains with
		/// default string equality, which is case-sensitive.
		/// </summary>
		private static IEnumerable<MiniTargetGroupRecord> GetGroupsToRemove(TargetGroupUpdateMode updateMode, List<MiniTargetGroupRecord> resultTargetGroups, List<string> importTargetGroupTitles)
		{
			if (updateMode == TargetGroupUpdateMode.AppendAndRemoveAll)
			{
				return resultTargetGroups.Where(tg => tg.TargetGroupId.HasValue && !importTargetGroupTitles.Contains(tg.TargetGroupTitle));
			}

			// Entries with a RuleId are kept, so only assignments not tied to a rule are removed.
			if (updateMode == TargetGroupUpdateMode.AppendAndRemoveOwn)
			{
				// only groups manually assigned (not regelbasierte)
				return resultTargetGroups.Where(tg => tg.TargetGroupId.HasValue && !tg.RuleId.HasValue && !importTargetGroupTitles.Contains(tg.TargetGroupTitle));
			}

			// Any other mode, including AppendAndAssignManager, removes nothing.
			return Enumerable.Empty<MiniTargetGroupRecord>();
		}
		
		/// <summary>
		/// Imported titles are added without an id, so they count as pending assignments. Titles
		/// already in the list, compared with TitleComparer, are skipped, so each title appears
		/// once per user.
		/// </summary>
		private static void AddImportTargetGroupsToUserResult(UserTargetGroupResultRecord userResultRecord, UserTargetGroupImportRecord importRecord)
		{
			foreach (string importTg in importRecord.TargetGroupTitles)
			{
				MiniTargetGroupRecord targetGroupRecord = new MiniTargetGroupRecord(importTg);
				targetGroupRecord.TargetGroupManager = importRecord.TargetGroupManager;

				if (!userResultRecord.TargetGroups.Contains(targetGroupRecord, MiniTargetGroupRecord.TitleComparer))
				{
					userResultRecord.TargetGroups.Add(targetGroupRecord);
				}
			}
		}

		#endregion private helpers
	}
}
