/*
 * Lists the database steps for a test item's status in three phases. The first removes its rows
 * for good. The second is a pre-delete pass over the user's scores, certificate, history, test
 * session, override and ratings rows. The third is a restore pass that walks the same tables in
 * the opposite order. Restore is written out as its own list rather than derived from pre-delete,
 * because its override and ratings steps use different SQL and conditions. As in the other status
 * actions, each call builds new action objects whose @ parameters are bound elsewhere.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Deletion.Database;
using Veldabex.BizObjects.Deletion.EntryActions;
using Veldabex.BizObjects.Deletion.Interfaces;
using Veldabex.BizObjects.StatusDeletion.Interfaces;

namespace Veldabex.BizObjects.StatusDeletion.Items
{
	[ComVisible(true)]
	public class DBTestStatusActions : IStatusActions
    {
		#region Delete
		public List<IEntryAction<string>> DeleteActions()
		{
			// Order matters for the session tables. Rows keyed by testsession_id (recommendations,
			// stats questions, choices and stats sessions) and tblTasTestSessionQuestions, keyed
			// by testSessionId, are deleted before the tblTasTestSessions row matched on id =
			// @session_id.
			return new List<IEntryAction<string>>
			{
				//sp_DeleteUserScorePhysical
				new CustomSqlEntryAction(new List<string> { "EXEC sp_DeleteUserScorePhysical @educationTime_id;" }),
				//tblUserItemCertificate
				new DeleteTableEntryAction("tblUserItemCertificate", new Dictionary<string, string> { { "id", "@certificate_id" } }),
				//tblPreDeletionDetail by status_id
				new DeleteTableEntryAction("tblPreDeletionDetail", new Dictionary<string, string> { { "status_id", "@status_id" } }),
				new DeleteTableEntryAction("tblStatusUserItemHistory", new Dictionary<string, string> { { "id", "@status_id" } }),
				//tblLearningRecommendationsByTestSession
				new DeleteTableEntryAction("tblLearningRecommendationsByTestSession", new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				//tblTasStatsTestSessionQuestions
				new DeleteTableEntryAction("tblTasStatsTestSessionQuestions", new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				//tblTasStatsQuestionsChoice
				new DeleteTableEntryAction("tblTasStatsQuestionsChoice", new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				//tblTasStatsTestSessions
				new DeleteTableEntryAction("tblTasStatsTestSessions", new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				//tblTasTestSessionQuestions
				new DeleteTableEntryAction("tblTasTestSessionQuestions", new Dictionary<string, string> { { "testSessionId", "@session_id" } }),
				//tblTasTestSessions
				new DeleteTableEntryAction("tblTasTestSessions", new Dictionary<string, string> { { "id", "@session_id" } }),
				//tblUsersItemsRatings
				new DeleteTableEntryAction("tblUsersItemsRatings", new Dictionary<string, string> { { "item_id", "@item_id" }, { "user_id", "@user_id" } })
			};
		}
		#endregion

		#region PreDelete

		public List<IEntryAction<string>> PreDeleteActions()
		{
			// Every action below passes @user_id as the value for the user_id column; restore
			// passes @originalUser_id instead.
			var userParameter = "@user_id";
			// The override steps run as a pair. The first acts on @originalUser_id's row for the
			// item, but only when @user_id has no row for that item yet. The SQL after it then
			// copies @user_id's row under @originalUser_id, with a new id from NEWID(), unless
			// such a row already exists. Ratings are acted on only when the original user has no
			// history row for the item with status 2.
			return new List<IEntryAction<string>>
			{
				new PreDeleteTableEntryAction("tblUserItemScores", "user_id", userParameter, new Dictionary<string, string> { { "referenceScore_id", "@educationTime_id" } }),
				new PreDeleteTableEntryAction("tblUserItemScores", "user_id", userParameter, new Dictionary<string, string> { { "id", "@educationTime_id" } }),
				new PreDeleteTableEntryAction("tblUserItemCertificate", "user_id", userParameter, new Dictionary<string, string> { { "id", "@certificate_id" } }),
				new PreDeleteTableEntryAction("tblStatusUserItemHistory", "user_id", userParameter, new Dictionary<string, string> { { "id", "@status_id" } }),
				new PreDeleteTableEntryAction("tblLearningRecommendationsByTestSession", "user_id", userParameter, new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				//first by user and then by session
				//tblTasStatsTestSessionQuestions, tblTasStatsQuestionsChoice
				new PreDeleteTableEntryAction("tblTasStatsTestSessions", "user_id", userParameter, new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				//tblTasTestSessionQuestions
				new PreDeleteTableEntryAction("tblTasTestSessions", "user_id", userParameter, new Dictionary<string, string> { { "id", "@session_id" } }),
				//special case with tblStatusUserItemOverride- before moving it to another user - add him as a record with the real user. 
				//then delete record
				//then update record with the not real user
				new PreDeleteTableEntryAction("tblStatusUserItemOverride", "user_id", userParameter, new Dictionary<string, string> {
					{ "user_id", "@originalUser_id" }, { "item_id", "@item_id" } },
					new List<string>{ "NOT EXISTS(SELECT * FROM tblStatusUserItemOverride WHERE user_id = @user_id and item_id = @item_id)" }),
					//then create a copy of the item bell with the actual user
					new CustomSqlEntryAction(new List<string>{ @"
IF NOT EXISTS(SELECT * FROM tblStatusUserItemOverride WHERE user_id = @originalUser_id and item_id = @item_id)
BEGIN
    INSERT INTO
        tblStatusUserItemOverride
        (
            id,
            user_id,
            item_id,
            assignedDate,
            lastStatusCriteriaChangeDate,
            overrideAlertSentDate,
            overrideFinalAlertSentDate,
            overrideDate,
            readyForNewCreditPointsDate,
            voluntaryOverrideDate,
            periodStart,
            isInitialPeriod,
            periodActionType
        )
    SELECT
        NEWID(),
        @originalUser_id,
        item_id,
        assignedDate,
        lastStatusCriteriaChangeDate,
        overrideAlertSentDate,
        overrideFinalAlertSentDate,
        overrideDate,
        readyForNewCreditPointsDate,
        voluntaryOverrideDate,
        periodStart,
        isInitialPeriod,
        periodActionType
    FROM
        tblStatusUserItemOverride
    WHERE
        user_id = @user_id
        AND item_id = @item_id
END"}),
				new PreDeleteTableEntryAction("tblUsersItemsRatings", "user_id", userParameter, new Dictionary<string, string> { { "user_id", "@originalUser_id" }, { "item_id", "@item_id" } }, 
				new List<string> { "NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @originalUser_id AND item_id = @item_id and status = 2)" }),
				};
		}
		#endregion

		#region Restore
		public List<IEntryAction<string>> RestoreActions()
		{
			// Covers the same tables as PreDeleteActions in reverse order, each now given
			// @originalUser_id. tblUserItemScores is handled by id first and then by
			// referenceScore_id.
			var userParameter = "@originalUser_id";
			// When @user_id also has an override row for the item, the override SQL first deletes
			// @originalUser_id's row, such as the one the pre-delete SQL inserts, before
			// @user_id's row is acted on. Ratings are restored only if created is no later than
			// deleteStart of the cleanup log. That log is joined through this status's
			// tblPreDeletionDetail and has type CleanUpType.Question, whose value is written into
			// the SQL text as an integer when the list is built. If no log row matches, the
			// subquery yields NULL and the comparison is not true. The pre-deletion detail row is
			// removed last.
			return new List<IEntryAction<string>>
			{
				new PreDeleteTableEntryAction("tblTasTestSessions", "user_id", userParameter, new Dictionary<string, string> { { "id", "@session_id" } }),
				//tblTasStatsTestSessionQuestions, tblTasStatsQuestionsChoice
				new PreDeleteTableEntryAction("tblTasStatsTestSessions", "user_id", userParameter, new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				new PreDeleteTableEntryAction("tblLearningRecommendationsByTestSession", "user_id", userParameter, new Dictionary<string, string> { { "testsession_id", "@session_id" } }),
				new PreDeleteTableEntryAction("tblStatusUserItemHistory", "user_id", userParameter, new Dictionary<string, string> { { "id", "@status_id" } }),
				new PreDeleteTableEntryAction("tblUserItemCertificate", "user_id", userParameter, new Dictionary<string, string> { { "id", "@certificate_id" } }),
				new PreDeleteTableEntryAction("tblUserItemScores", "user_id", userParameter, new Dictionary<string, string> { { "id", "@educationTime_id" } }),
				new PreDeleteTableEntryAction("tblUserItemScores", "user_id", userParameter, new Dictionary<string, string> { { "referenceScore_id", "@educationTime_id" } }),
				new CustomSqlEntryAction(new List<string>{ @"
IF EXISTS(SELECT * FROM tblStatusUserItemOverride WHERE user_id = @user_id AND item_id = @item_id)
BEGIN
    DELETE FROM
        tblStatusUserItemOverride
    WHERE
        user_id = @originalUser_id
        AND item_id = @item_id
END"}),
				new PreDeleteTableEntryAction("tblStatusUserItemOverride", "user_id", userParameter, new Dictionary<string, string> { { "user_id", "@user_id" }, { "item_id", "@item_id" } }),
				new PreDeleteTableEntryAction("tblUsersItemsRatings", "user_id", userParameter, new Dictionary<string, string> { { "user_id", "@user_id" }, { "item_id", "@item_id" } }, 
				new List<string> {$@"
created <= (
    SELECT
        cudl.deleteStart
    FROM
        tblCleanUpDailyLog cudl
        JOIN tblPreDeletionDetail pdd
            ON  pdd.dailyLog_id = cudl.id
    WHERE
        pdd.status_id = @status_id
        AND cudl.type = {(int)CleanUpType.Question})" }),
				new DeleteTableEntryAction("tblPreDeletionDetail", new Dictionary<string, string> { { "status_id", "@status_id" } }),
			};
		}
		#endregion
	}
}
