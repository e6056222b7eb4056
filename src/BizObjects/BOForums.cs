using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object of the forums of the learner desktop.
    /// </summary>
    [ComVisible(true)]
    public class BOForums
    {
        /// <summary>
        /// Entry tag function of the menu that counts only the new topics (top level postings).
        /// </summary>
        private const string NewForumTop = "NewForumTop";

        /// <summary>
        /// True when the forum is blocked for the user (the user may not open it).
        /// </summary>
        /// <param name="user_id">Id of the user</param>
        /// <param name="forum_id">Id of the forum</param>
        public static bool IsBlockedForUser(int user_id, Guid forum_id)
        {
            return DbProcedures.IsBlockedForUser("sp_IsForumBlockedForUser", user_id, "@forum_id", forum_id, "forum");
        }

        /// <summary>
        /// The text the menu shows beside the forum entry when there are postings the user has not read yet;
        /// null when there are none.
        /// </summary>
        /// <param name="entryTagFunction">"NewForumTop": count only the new topics; "NewForum": count all new postings</param>
        /// <param name="appUser">The user</param>
        public static string GetNewMessageInfoText(string entryTagFunction, AppUser appUser)
        {
            int count = GetNewMessageCount(appUser.MandantId, appUser.UserId, NewForumTop.Equals(entryTagFunction, StringComparison.OrdinalIgnoreCase));
            if (count <= 0)
            {
                return null;
            }
            return appUser.ResourceStringFormat("LearnerDesktop.Navigation.Forum.New", count);
        }

        /// <summary>
        /// Number of the postings in the forums open to the user that the user has not read yet.
        /// </summary>
        private static int GetNewMessageCount(Guid mandator_id, int user_id, bool onlyTopics)
        {
            var spParams = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@onlyTopics", SqlDbType.Bit) { Value = onlyTopics },
                new SqlParameter("@count", SqlDbType.Int) { Direction = ParameterDirection.Output }
            };
            object count;
            DbProcedures.ExecuteForOutput("sp_GetNewForumMessagesCount", spParams, "@count", "user " + user_id, out count);
            return count == null ? 0 : Convert.ToInt32(count);
        }
    }
}
