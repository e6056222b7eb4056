/*
 * Lists the database steps for an external item's status in three phases: removing its rows for
 * good, a pre-delete pass, and undoing that pass. Each call builds new action objects that carry
 * table names, column-to-parameter filters and SQL text with @ parameters. The values for those
 * parameters are bound elsewhere. Restore is built from the same private list as pre-delete, with
 * the user parameter swapped and the order reversed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldabex.BizObjects.Deletion.Interfaces;
using Veldabex.BizObjects.StatusDeletion.Interfaces;
using Veldabex.BizObjects.Deletion.EntryActions;
using Veldabex.BizObjects.Deletion.Database;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.StatusDeletion.Items
{
	[ComVisible(true)]
	public class DBExternalItemStatusActions : IStatusActions
	{
		#region Delete
		public List<IEntryAction<string>> DeleteActions()
		{
			return new List<IEntryAction<string>>
			{
				//sp_DeleteUserScorePhysical
				new CustomSqlEntryAction(new List<string> { "EXEC sp_DeleteUserScorePhysical @educationTime_id;" }),
				//tblUserItemCertificate
				new DeleteTableEntryAction("tblUserItemCertificate", new Dictionary<string, string> { { "id", "@certificate_id" } }),
				//tblPreDeletionDetail by status_id
				new DeleteTableEntryAction("tblPreDeletionDetail", new Dictionary<string, string> { { "status_id", "@status_id" } }),
				//tblStatusUserItemHistory
				new DeleteTableEntryAction("tblStatusUserItemHistory", new Dictionary<string, string> { { "id", "@status_id" } }),
				//tblUsersItemsRatings
				new DeleteTableEntryAction("tblUsersItemsRatings", new Dictionary<string, string> { { "user_id", "@user_id" }, { "item_id", "@item_id" } })

			};
		}
		#endregion

		#region PreDelete

		public List<IEntryAction<string>> PreDeleteActions()
		{
			return PreDeleteActions("@user_id");
		}

		#endregion
		#region Restore
		public List<IEntryAction<string>> RestoreActions()
		{
			// A fresh list is built on every call, so reversing it and adding to it here never
			// change what PreDeleteActions returns.
			var restoreActions = PreDeleteActions("@originalUser_id");

			restoreActions.Reverse();

			// This step is added after the reverse, so the status's pre-deletion record is removed
			// only after every other table has been handled.
			restoreActions.Add(new DeleteTableEntryAction("tblPreDeletionDetail", new Dictionary<string, string> { { "status_id", "@status_id" } }));

			return restoreActions;

		}
		#endregion

		private List<IEntryAction<string>> PreDeleteActions(string userParameterName)
		{
			return new List<IEntryAction<string>>
			{
				new PreDeleteTableEntryAction("tblUserItemScores", "user_id", userParameterName, new Dictionary<string, string> { { "id", "@educationTime_id" } }),
				new PreDeleteTableEntryAction("tblUserItemScores", "user_id", userParameterName, new Dictionary<string, string> { { "referenceScore_id", "@educationTime_id" } }),
				new PreDeleteTableEntryAction("tblUserItemCertificate", "user_id", userParameterName, new Dictionary<string, string> { { "id", "@certificate_id" } }),
				new PreDeleteTableEntryAction("tblStatusUserItemHistory", "user_id", userParameterName, new Dictionary<string, string> { { "id", "@status_id" } }),
				new PreDeleteTableEntryAction("tblUsersItemsRatings", "user_id", userParameterName, new Dictionary<string, string> { { "user_id", userParameterName == "@user_id" ? "@originalUser_id" : "@user_id" }, { "item_id", "@item_id" } }),
			};
		}
	}
}
