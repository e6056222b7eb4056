/*
 * Describes the SQL work for one theme status entry in three phases: pre-delete, restore and final
 * delete. Each is a list of entry actions. Each method builds a new list on every call and the
 * class has no fields, so the lists share only the parameter names they use. Those names are
 * @user_id, @originalUser_id, @item_id, @status_id, @session_id, @educationTime_id,
 * @certificate_id, @startDate, @endDate and @isLatestStatusForSession, and nothing here gives them
 * values. Pre-delete and restore mirror each other by swapping @originalUser_id and @user_id.
 * Later steps test rows that earlier steps act on, so list order is part of the behaviour.
 */
namespace Veldabex.BizObjects.StatusDeletion.Items
{
    using System.Collections.Generic;
    using Deletion.Database;
    using Deletion.EntryActions;
    using Deletion.Interfaces;
    using Interfaces;

    /// <summary>
    /// ComVisible(true) makes this public class and its public methods visible to COM clients, as
    /// well as to .NET callers that use it through IStatusActions.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DBThemeStatusActions : IStatusActions
    {
        public List<IEntryAction<string>> DeleteActions()
        {
            // Each DeleteTableEntryAction names a table, pairs columns with the parameters they
            // are matched on, and may add raw SQL conditions. CustomSqlEntryAction carries SQL
            // text as a list of strings, and the join deletes split one statement over several
            // pieces. The filter startTime < DATEADD(ss, 1, @startDate) reaches one second past
            // @startDate: with @startDate at 10:00:00, a session at 10:00:00.500 is included and
            // one at 10:00:01 is not. Course history and session SCORM rows go before
            // tblStatsThemeSessions because their filters look up session ids there; removing the
            // sessions first would leave those rows unmatched.
            return new List<IEntryAction<string>>
            {
                new CustomSqlEntryAction
                (
                    new List<string>
                    {
                        "EXEC sp_DeleteUserScorePhysical @educationTime_id;"

                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblUserItemCertificate",
                    new Dictionary<string, string>
                    {
                        { "id", "@certificate_id" }
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblPreDeletionDetail",
                    new Dictionary<string, string>
                    {
                        { "status_id", "@status_id" }
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblStatusUserItemHistory",
                    new Dictionary<string, string>
                    {
                        { "id", "@status_id" }
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblStatusUserItemOverride",
                    new Dictionary<string, string>
                    {
                        { "user_id", "@user_id" },
                        { "item_id", "@item_id" },
                    }
                ),

                new DeleteTableEntryAction
                (
                    "tblSCORMData",
                    new Dictionary<string, string>
                    {
                        { "UserId", "@user_id" },
                        { "theme_id", "@item_id" },
                    },
                    new List<string>
                    {
                        "NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @user_id AND item_id = @item_id)"
                    }
                ),

                new DeleteTableEntryAction
                (
                    "tblStatusUserCourseHistory",
                    new Dictionary<string, string>
                    {
                        { "user_id", "@user_id" },
                        { "theme_id", "@item_id" }
                    },
                    new List<string>
                    {
                        "themeSession_id IN (SELECT id FROM tblStatsThemeSessions WHERE theme_id = @item_id AND user_id = @user_id AND startTime < DATEADD(ss, 1, @startDate))"
                    }
                ),
                 new DeleteTableEntryAction
                 (
                      "tblThemeSessionSCORMData",
                      new Dictionary<string, string>
                      {
                          { "user_id", "@user_id" },
                          { "theme_id", "@item_id" },
                      },

                      new List<string>
                      {
                          "themeSession_id IN (SELECT id FROM tblStatsThemeSessions WHERE theme_id = @item_id AND user_id = @user_id AND startTime < DATEADD(ss, 1, @startDate))"
                      }
                 ),
                new CustomSqlEntryAction
                (
                    new List<string>
                    {
                        "DELETE statusHistory FROM tblStatusUserCourseHistory statusHistory ",
                        "INNER JOIN tblStatsThemeSessions ON statusHistory.themeSession_id = tblStatsThemeSessions.id ",
                        "WHERE tblStatsThemeSessions.[user_id]=@user_id AND @user_id IS NOT NULL ",
                        "AND tblStatsThemeSessions.[theme_id]=@item_id AND @item_id IS NOT NULL ",
                        "AND (tblStatsThemeSessions.startTime < DATEADD(ss, 1, @startDate)) \n"
                    }
                ),

                new DeleteTableEntryAction
                (
                    "tblStatsThemeSessions",
                    new Dictionary<string, string>
                    {
                        { "user_id", "@user_id" },
                        { "theme_id", "@item_id" }
                    },
                    new List<string>
                    {
                        "startTime < DATEADD(ss, 1, @startDate)"
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblStatusUserCourse",
                    new Dictionary<string, string>
                    {
                        { "userid", "@user_id" },
                        { "theme_id", "@item_id" }
                    },
                    new List<string>
                    {
                        "NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @user_id AND item_id = @item_id)"
                    }
                ),

                new CustomSqlEntryAction
                (
                    new List<string>
                    {
                        "DELETE scormData FROM tblThemeSessionSCORMData scormData ",
                        "INNER JOIN tblThemeSessions ON scormData.themeSession_id = tblThemeSessions.id ",
                        "WHERE tblThemeSessions.[user_id]=@user_id AND @user_id IS NOT NULL ",
                        "AND tblThemeSessions.[id]=@session_id AND @session_id IS NOT NULL ",
                        "AND (NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @user_Id AND session_id = @session_id))  \n"
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblThemeSessions",
                    new Dictionary<string, string>
                    {
                        { "id", "@session_id" },
                        { "user_id", "@user_id" }
                    },
                    new List<string>
                    {
                        "NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @user_Id AND session_id = @session_id)"
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblUsersItemsRatings",
                    new Dictionary<string, string>
                    {
                        { "item_id", "@item_id" },
                        { "user_id", "@user_id" }
                    }
                )

            };
        }

        public List<IEntryAction<string>> PreDeleteActions()
        {
            // This is passed as the third argument, after the user column name, to every
            // PreDeleteTableEntryAction in this list. The column is user_id except for
            // tblSCORMData, which uses UserId. The match dictionaries use @originalUser_id, so
            // each step pairs rows found under the original user with the @user_id parameter.
            // RestoreActions swaps the two names, and changing one side alone breaks that mirror.
            string newCreateReference = "@user_id";

            // The two session steps pair the parameter @isLatestStatusForSession with the literal
            // 1, instead of pairing a column with a parameter; the restore list has no such pair.
            // The tblSCORMData step applies only when @originalUser_id has no history left for the
            // item. The override step applies only when @user_id has no override for the item. The
            // SQL after it inserts an override for @originalUser_id only when that user has none.
            // It copies every column except id from the @user_id row and uses a NEWID() key. With
            // no @user_id row, the SELECT yields nothing and nothing is inserted.
            return new List<IEntryAction<string>>
            {
                new PreDeleteTableEntryAction
                (
                    "tblUserItemScores",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "referenceScore_id", "@educationTime_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblUserItemScores",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@educationTime_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblUserItemCertificate",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@certificate_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblStatusUserItemHistory",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@status_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblStatusUserCourseHistory",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "user_id", "@originalUser_id" },
                        { "theme_id", "@item_id" }
                    },
                    new List<string>
                    {
                        "themeSession_id IN (SELECT id FROM tblStatsThemeSessions WHERE theme_id = @item_id AND user_id = @originalUser_id AND startTime < DATEADD(ss, 1, @startDate))"
                    }
                ),
                new PreDeleteTableEntryAction
                (
                     "tblStatsThemeSessions",
                     "user_id",
                     newCreateReference,
                     new Dictionary<string, string>
                     {
                          { "user_id", "@originalUser_id" },
                          { "theme_id", "@item_id" },
                     },
                     new List<string>
                     {
                          "startTime < DATEADD(ss, 1, @startDate)"
                     }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblThemeSessionSCORMData",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "themeSession_id", "@session_id"},
                        { "@isLatestStatusForSession", "1" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblThemeSessions",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@session_id"},
                        { "@isLatestStatusForSession", "1" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblSCORMData",
                    "UserId",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "UserId", "@originalUser_id" },
                        { "theme_id", "@item_id" },
                    },
                    new List<string>
                    {
                        "NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @originalUser_id AND item_id = @item_id)"
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblStatusUserItemOverride",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "user_id", "@originalUser_id" },
                        { "item_id", "@item_id" }
                    },

                    new List<string>
                    {
                        "NOT EXISTS(SELECT * FROM tblStatusUserItemOverride WHERE user_id = @user_id and item_id = @item_id)"
                    }
                ),
                new CustomSqlEntryAction
                (
                    new List<string>
                    {
                        @"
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
END"
                    }
                ),
                 new CustomSqlEntryAction
                 (
                     new List<string>
                     {
                         @"
IF EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @originalUser_id AND item_id = @item_id)
BEGIN
    DECLARE @createdReason_id INT = (SELECT createdReason_id FROM tblStatusUserItemHistory where id = @status_id);
    EXEC sp_CalculateStateForThemeForUser @originalUser_id, @item_id, @createdReason_id;
END
ELSE
BEGIN
    DELETE FROM tblStatusUserCourse WHERE UserId = @originalUser_id and theme_id = @item_id
END"
                     }
                 ),
                 new PreDeleteTableEntryAction
                 (
                     "tblUsersItemsRatings",
                     "user_id",
                     newCreateReference,
                     new Dictionary<string, string>
                     {
                         { "user_id", "@originalUser_id" },
                         { "item_id", "@item_id" }
                     },
                     new List<string>
                     {
                         "NOT EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @originalUser_id AND item_id = @item_id and status = 2)"
                     }
                 )
            };
        }

        public List<IEntryAction<string>> RestoreActions()
        {
            // This is the reference for every PreDeleteTableEntryAction below, the reverse of
            // @user_id in PreDeleteActions, and the match dictionaries here use @user_id. The two
            // score steps run in the opposite order from the pre-delete list: by id first, then by
            // referenceScore_id. The tblSCORMData step applies only when @originalUser_id already
            // has history for the item, the inverse of the NOT EXISTS test in the pre-delete list.
            string newCreateReference = "@originalUser_id";

            // Before the override step, any override held by @originalUser_id for the item is
            // deleted, but only when @user_id has one, the same row the next step matches. Theme
            // state is recalculated only when @isLatestStatusForSession is 1. In the ratings
            // condition, {0} inside the $@ string interpolates the constant 0, so the SQL reads
            // cudl.type = 0. Only ratings created no later than the deleteStart of the cleanup log
            // linked to @status_id match; with no such log, comparing with NULL matches nothing.
            // tblPreDeletionDetail is deleted last because that condition reads it.
            return new List<IEntryAction<string>>
            {
                new PreDeleteTableEntryAction
                (
                    "tblUserItemScores",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@educationTime_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblUserItemScores",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "referenceScore_id", "@educationTime_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblUserItemCertificate",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@certificate_id" }
                    }
                ),
                 new CustomSqlEntryAction
                 (
                     new List<string>
                     {
                         @"
IF EXISTS(SELECT * FROM tblStatusUserItemOverride WHERE user_id = @user_id AND item_id = @item_id)
BEGIN
    DELETE FROM
        tblStatusUserItemOverride
    WHERE
        user_id = @originalUser_id
        AND item_id = @item_id
END"
                     }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblStatusUserItemOverride",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "user_id", "@user_id" },
                        { "item_id", "@item_id" }
                    }
                ),
                new CustomSqlEntryAction
                (
                    new List<string>
                    {
                        @"
IF @endDate IS NULL AND EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @originalUser_id AND item_id = @item_id AND startDate > @startDate)
BEGIN
    UPDATE
        tblStatusUserItemHistory
    SET
        endDate = 
        (
            SELECT
                MIN(startDate)
            FROM
                tblStatusUserItemHistory
            WHERE
                user_id = @originalUser_id
                AND item_id = @item_id
                AND startDate > @startDate
        )
    WHERE
        id = @status_id
END",
                        @"
IF @endDate IS NULL AND EXISTS(SELECT * FROM tblThemeSessions WHERE user_id = @originalUser_id AND theme_id = @item_id AND startDate > @startDate)
BEGIN
    UPDATE
        tblThemeSessions
    SET
        endDate = 
        (
            SELECT
                MIN(startDate)
            FROM
                tblThemeSessions
            WHERE
                user_id = @originalUser_id
                AND theme_id = @item_id
                AND startDate > @startDate
        )
    WHERE
        id = @session_id
END"
                    }
                 ),
                new PreDeleteTableEntryAction
                (
                    "tblStatusUserItemHistory",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@status_id" }
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblStatusUserCourseHistory",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "user_id", "@user_id" },
                        { "theme_id", "@item_id" }
                    },
                    new List<string>
                    {
                        "themeSession_id IN (SELECT id FROM tblStatsThemeSessions WHERE theme_id = @item_id AND user_id = @user_id AND startTime < DATEADD(ss, 1, @startDate))"
                    }
                ),
                new PreDeleteTableEntryAction
                (
                     "tblStatsThemeSessions",
                     "user_id",
                     newCreateReference,
                     new Dictionary<string, string>
                     {
                          { "user_id", "@user_id" },
                          { "theme_id", "@item_id" },
                     },
                     new List<string>
                     {
                          "startTime < DATEADD(ss, 1, @startDate)"
                     }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblThemeSessionSCORMData",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "themeSession_id", "@session_id"},
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblThemeSessions",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "id", "@session_id"},
                    }
                ),
                new PreDeleteTableEntryAction
                (
                    "tblSCORMData",
                    "UserId",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "UserId", "@user_id" },
                        { "theme_id", "@item_id" },
                    },
                    new List<string>
                    {
                        "EXISTS(SELECT * FROM tblStatusUserItemHistory WHERE user_id = @originalUser_id AND item_id = @item_id)"
                    }
                ),
                new CustomSqlEntryAction
                 (
                     new List<string>
                     {
                         @"
IF @isLatestStatusForSession = 1
BEGIN
    DECLARE @createdReason_id INT = (SELECT createdReason_id FROM tblStatusUserItemHistory where id = @status_id);
    EXEC sp_CalculateStateForThemeForUser @originalUser_id, @item_id, @createdReason_id;
END"
                     }
                 ),
                new PreDeleteTableEntryAction
                (
                    "tblUsersItemsRatings",
                    "user_id",
                    newCreateReference,
                    new Dictionary<string, string>
                    {
                        { "user_id", "@user_id" },
                        { "item_id", "@item_id" }
                    },
                    new List<string>
                    {
                        $@"
created <= (
    SELECT
        cudl.deleteStart
    FROM
        tblCleanUpDailyLog cudl
        JOIN tblPreDeletionDetail pdd
            ON  pdd.dailyLog_id = cudl.id
    WHERE
        pdd.status_id = @status_id
        AND cudl.type = {0})"
                    }
                ),
                new DeleteTableEntryAction
                (
                    "tblPreDeletionDetail",
                    new Dictionary<string, string>
                    {
                        { "status_id", "@status_id" }
                    }
                )
            };
        }
    }
}
