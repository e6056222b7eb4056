/*
 * Reads and writes one user's item ratings through stored procedures, and emails a rating
 * notification. An instance is bound to a single user id at construction, and the list,
 * single-item, category, save and delete calls send that id as the user parameter. The mail
 * methods take the user id as an argument instead. Listing and category queries use Dapper on a
 * Database connection, while single-item reads, saves and deletes pass explicit SqlParameter lists
 * to DbAccess. GetItemRatingRestrictions works on entries returned by GetUserRatings to tell
 * whether the rating window has closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;
using Veldabex.BizObjects.Ratings.UserItemRating;
using Veldabex.Web.UI.ViewModel.ListEntries;
using Veldabex.Web.ViewModel.DTO;
using log4net;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.Enums;
using Dapper;


namespace Veldabex.BizObjects.Ratings
{
    /// <summary>
    /// Holds only the bound user id besides the shared logger, so one instance can serve repeated
    /// calls for that user.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserRatings
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(UserRatings));
        private int _userId;

        public UserRatings(int userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// Loads the user first because both the mandator filter and the availability window come
        /// from the user's mandator and settings. The option is sent as its hash code, which for an
        /// int-backed enum is its numeric value, so all, rated and notRated go out as 0, 1 and 2.
        /// </summary>
        public List<UserItemRatingListEntry> GetUserRatings(RatingType option)
        {
            AppUser ratingUser = AppUser.Get(_userId);
            // A mandator whose trainings are multi-mandator sends a null mandator id; any other
            // sends its own id.
            var mandatorForRatings = !ratingUser.Mandator.TrainingsMultiMandator ? ratingUser.Mandator.Id : (Guid?)null;
            int? ratingAvailabilityWeeks = ratingUser.VeldabexSettings.LearnerDesktop.RatingAvailabilityWeeks;

            DynamicParameters parameters = new DynamicParameters(new { user_id = _userId, option = option.GetHashCode(), mandator_id = mandatorForRatings, ratingAvailabilityWeeks = ratingAvailabilityWeeks });

            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();

                var result = conn.Query("sp_GetUserRatings", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                    .Select(x =>
                    {
                        // A null item_id becomes Guid.Empty, an empty learner title falls back to
                        // the plain title, and HasRating is true only when hasRating is exactly 1,
                        // so null or 0 both give false.
                        var r = new UserItemRatingListEntry
                        {
                            UserId = _userId,
                            ItemId = x.item_id ?? Guid.Empty,
                            Title = string.IsNullOrEmpty(x.titleForLearner) ? x.title : x.titleForLearner,
                            LastStatus = CommonHelper.GetDate(x.lastStatus),
                            LastStatusFormatted = DateRangeFormatter.FormatDateRange(CommonHelper.GetDate(x.lastStatus), null, new Web.UI.Localization(ratingUser.ResourceString).ShortDateTimeFormat),
                            HasRating = x.hasRating != null && x.hasRating == 1,
                            IsDeleted = x.isDeleted == 1
                        };

                        // Type stays Unknown when parsing fails, including when itemType_id is
                        // null and ToString cannot bind. Enum.Parse also accepts a numeric string
                        // such as "99" even if no member has that value.
                        r.Type = ItemType.Unknown;
                        try
                        {
                            r.Type = (ItemType)Enum.Parse(typeof(ItemType), x.itemType_id.ToString());
                        }
                        catch { }
                        return r;
                    });
                // ToList forces the lazy Select, so every entry is built before the connection is
                // disposed.
                return result.ToList();
            }
        }


        /// <summary>
        /// Returns the first row only, mapped with the requested item id. A null result from
        /// ExtractDataRows is reported as a DatabaseException carrying the procedure name and row
        /// count.
        /// </summary>
        public ItemRateEntry GetUserItemRating(Guid itemId)
        {
            string storeProcedure = "sp_GetUserItemRating";
            List<SqlParameter> parameters = new List<SqlParameter>() {
                new SqlParameter(){ParameterName = "@user_id", SqlDbType = SqlDbType.Int, Value = _userId},
                new SqlParameter(){ParameterName = "@item_id", SqlDbType = SqlDbType.UniqueIdentifier, Value = itemId}
            };

            DataSet ds;
            int count;
            using (var db = new DbAccess())
            {
                count = db.GetDataSetRows(out ds, storeProcedure, parameters);
            }

            List<DataRow> dataRows = DbUtil.ExtractDataRows(ds, count);
            if (dataRows == null)
            {
                throw new DatabaseException("No row returned", storeProcedure, count);
            }
            return ItemRateEntry.MapRowToObject(dataRows.First(), itemId, null);
        }

        /// <summary>
        /// Only SqlException is turned into a failed Result and logged. Any other exception, such
        /// as one thrown inside the mapping lambda, reaches the caller.
        /// </summary>
        public Result<List<UserItemCategoryRatingListEntry>> GetUserItemCategoriesRating(Guid itemId, int languageId, Guid? mandator_Id = null)
        {
            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();
                string storeProcedure = "sp_GetUserItemCategoriesRating";
                try
                {
                    var parameters = new
                    {
                        userId = _userId,
                        itemId = itemId,
                        languageId = languageId,
                        mandatorId = mandator_Id
                    };

                    // Each row is split at averageRating and ratingBreakdown1. Columns before
                    // averageRating fill the list entry, those up to ratingBreakdown1 fill
                    // AggregateRatingInfo, and the rest become the dynamic breakdowns object.
                    var result = conn.Query<UserItemCategoryRatingListEntry, AggregateRatingInfo, dynamic, UserItemCategoryRatingListEntry>(storeProcedure, 
                        (overview, ratingInfo, breakdowns) =>
                        {
                            // Dapper yields a null ratingInfo when its columns are all null, so
                            // the entry is returned without RatingInfo.
                            if (ratingInfo == null) { return overview; }
                            // With zero ratings the breakdown counts are not converted, and
                            // RatingInfo is attached with whatever breakdown values it already
                            // had.
                            if (ratingInfo.TotalRatings > 0)
                            {
                                List<decimal> aggregateBreakdowns = new List<decimal>();
                                aggregateBreakdowns.Add((decimal)breakdowns.ratingBreakdown1);
                                aggregateBreakdowns.Add((decimal)breakdowns.ratingBreakdown2);
                                aggregateBreakdowns.Add((decimal)breakdowns.ratingBreakdown3);
                                aggregateBreakdowns.Add((decimal)breakdowns.ratingBreakdown4);
                                aggregateBreakdowns.Add((decimal)breakdowns.ratingBreakdown5);

                                // The five counts are converted together with arguments 100 and 0,
                                // so the conversion can take the other four counts into account
                                // for each value.
                                List<decimal> perfectRoundingPercentages = CommonHelper.GetPerfectRoundingPercentages(aggregateBreakdowns, 100, 0);

                                for (int i = 1; i <= 5; i++) // forloop for rating from 1 to 5
                                {
                                    // RatingBreakdown is keyed by star value 1 to 5 while the list
                                    // is zero-based. With results 10, 20, 30, 25 and 15, key 1
                                    // gets 10 and key 5 gets 15. The int cast truncates any
                                    // fraction.
                                    ratingInfo.RatingBreakdown[i] = (int)perfectRoundingPercentages[i - 1];
                                }
                            }
                            overview.RatingInfo = ratingInfo; // add RatingInfo to UserItemCategoryRatingListEntry object
                            return overview;
                        }, parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure,
                        splitOn: "averageRating,ratingBreakdown1");

                    return Result.Ok(result.ToList());
                }
                catch (SqlException ex)
                {
                    var errorMessage = string.Format("SQL Exception occurred when executing '{0}'", storeProcedure);
                    _log.Error(errorMessage, ex);
                    return Result.Fail<List<UserItemCategoryRatingListEntry>>(errorMessage);
                }
            }
        }

        /// <summary>
        /// Removes this instance's ratings for the item. The acting user is sent separately as
        /// deletingUserId and may differ from the bound user. Any non-zero procedure result throws
        /// DatabaseException with that code.
        /// </summary>
        public void Delete(Guid itemId, int deletingUserId)
        {
            string storeProcedure = "sp_DeleteUserItemRatings";
            List<SqlParameter> parameters = new List<SqlParameter>() {
                new SqlParameter(){ParameterName = "@user_id", SqlDbType = SqlDbType.Int, Value = _userId},
                new SqlParameter(){ParameterName = "@item_id", SqlDbType = SqlDbType.UniqueIdentifier, Value = itemId},
                new SqlParameter(){ParameterName = "@deletingUserId", SqlDbType = SqlDbType.Int, Value = deletingUserId}
            };
            using (var db = new DbAccess())
            {
                var result = db.Execute(storeProcedure, parameters);
                if (result != 0)
                {
                    throw new DatabaseException(storeProcedure, result);
                }
            }
        }

        /// <summary>
        /// Reports failure as false on a non-zero procedure result instead of throwing as Delete
        /// does. Returns true only when the result is 0.
        /// </summary>
        public bool Save(Guid itemId, int rating, Guid? categorId, string comment)
        {
            string storeProcedure = "sp_SaveUserItemCategoryRating";
            List<SqlParameter> parameters = new List<SqlParameter>() {
                new SqlParameter(){ParameterName = "@user_id", SqlDbType = SqlDbType.Int, Value = _userId},
                new SqlParameter(){ParameterName = "@item_id", SqlDbType = SqlDbType.UniqueIdentifier, Value = itemId},
                new SqlParameter(){ParameterName = "@rating", SqlDbType = SqlDbType.Int, Value = rating}
            };
            // ratingCategory_id
            if (categorId.HasValue)
            {
                parameters.Add(new SqlParameter()
                {
                    ParameterName = "@category_id",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = categorId.Value
                });
            }
            // Null and empty comments are both left out, so an empty string is never sent.
            if (!string.IsNullOrEmpty(comment))
            {
                parameters.Add(new SqlParameter()
                {
                    ParameterName = "@comment",
                    SqlDbType = SqlDbType.NVarChar,
                    Value = comment
                });
            }

            using (var db = new DbAccess())
            {
                var result = db.Execute(storeProcedure, parameters);
                if (result != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when the procedure yields no dataset or no tables. Otherwise only the first
        /// table is used.
        /// </summary>
        private DataTable GetUserItemRatingMailData(int userId, Guid itemId, int languageId)
        {
            var listParams = new List<SqlParameter>(3)
            {
                new SqlParameter("@user_id", userId),
                new SqlParameter("@item_id", itemId),
                new SqlParameter("@language_id", languageId)
            };
            using (var db = new DbAccess())
            {
                DataSet ds = db.GetDataSetRows("sp_GetUserItemRatingMailData", listParams);
                if (ds == null || ds.Tables.Count == 0) return null;
                return ds.Tables[0];
            }
        }
        /// <summary>
        /// When GetUserItemRatingMailData returns null, the loop throws inside the try and the
        /// failure is only logged, so no mail is sent. Database errors while fetching that data
        /// occur before the try and reach the caller.
        /// </summary>
        public void SendNotificationMail(Guid mandatorId, int userId, Guid itemId, int languageId)
        {
            string mailTemplateId = "AdminTool.Rating.Notification.Admin";
            Mandator mandator = BOMandator.GetMandator(mandatorId);

            string ratingCategoriesTableByLanquage = "", courseName = "", itemTypeName = "", ratingValue = "";
            DataTable userItemRatingMailData = GetUserItemRatingMailData(userId, itemId, languageId);

            try
            {
                foreach (DataRow dataRow in userItemRatingMailData.Rows)
                {
                    // A row without a category name carries the overall item rating and supplies
                    // the course name, type and rating; if several such rows come back, the last
                    // one wins. Every other row appends one category block.
                    if (dataRow["ratingCategoryName"] == DBNull.Value)
                    {
                        courseName = dataRow["name"].ToString();
                        itemTypeName = dataRow["itemType"].ToString();
                        ratingValue = dataRow["rating"].ToString();
                        continue;
                    }
                    ratingCategoriesTableByLanquage += ExtractUserItemRatingCategory(mandator, dataRow);
                }

                AppUser appUser = AppUser.Get(userId);

                var userBasicDetails = new UserBasicDetails
                {
                    Logon = appUser.DescUserCn,
                    FirstName = appUser.Firstname,
                    LastName = appUser.Lastname,
                    BusinessEmail = appUser.Email,
                    Gender = appUser.UserSex,
                    UserId = userId,
                    LanguageId = languageId
                };

                var recipient = new MailRecipient
                {
                    UserId = userId,
                    LanguageId = languageId
                };

                UserRatingContext contextData = new UserRatingContext(ratingCategoriesTableByLanquage,
                    courseName, itemTypeName, ratingValue, mandatorId, null, null, userBasicDetails, itemId);

                MessagePlaceholderCombiner<IUserRatingContext> placeholderCombiner = new MessagePlaceholderCombiner<IUserRatingContext>
                    (contextData, new UserRatingMailFactory(), new ActionExecutingUser());

                CoordinatedMailSender mailSender = new CoordinatedMailSender(mailTemplateId, contextData, placeholderCombiner, null);
                mailSender.SendEmail(recipient, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                _log.Warn("Can't send mail notification for user rating action. " + ex);
            }
        }

        /// <summary>
        /// Builds an HTML fragment: a break, the formatted category line, a break, the comment
        /// label, the comment, then two breaks. Name and comment are HTML-encoded, but the rating
        /// value is inserted as is. A DBNull comment renders as empty text because DBNull.ToString
        /// returns an empty string.
        /// </summary>
        private static string ExtractUserItemRatingCategory(Mandator mandator, DataRow row)
        {
            string br = "<br/>";
            return br
                +
                mandator.ResourceStringFormat("MailTemplate.AdminTool.Rating.Notification.Admin.CategoryPlaceholder",
                    System.Net.WebUtility.HtmlEncode(row["ratingCategoryName"]?.ToString()), row["rating"]) + br +
               mandator.ResourceString("MailTemplate.AdminTool.Rating.Notification.Admin.CommentPlaceholder") +
                System.Net.WebUtility.HtmlEncode(row["comment"]?.ToString()) +  br + br;
        }

        /// <summary>
        /// A null or non-positive weeksFromMandator skips the expiry check, and the restriction
        /// keeps whatever default ItemRatingRestrictions gives it. For 2 weeks, the window ends 14
        /// days after LastStatus, and it counts as expired once local DateTime.Now is later than
        /// that.
        /// </summary>
        public ItemRatingRestrictions GetItemRatingRestrictions(UserItemRatingListEntry userItemRatingListEntry, int? weeksFromMandator)
        {
            var restrictions = new ItemRatingRestrictions(userItemRatingListEntry.HasRating);
            if (weeksFromMandator > 0)
            {
                var lastStatusDate = userItemRatingListEntry.LastStatus;
                // Cannot be null here, because the greater-than-zero check fails for a null weeks
                // value.
                int? days = 7 * weeksFromMandator;
                var ratingAvailabilityPeriodExpireDate = lastStatusDate.AddDays((double)days);
                restrictions.HasRatingAvailabilityPeriodExpired = (DateTime.Now > ratingAvailabilityPeriodExpireDate);
            }

            return restrictions;
        }

        /// <summary>
        /// Numeric values are sent as the option parameter of sp_GetUserRatings by GetUserRatings.
        /// </summary>
        public enum RatingType : int
        {
            all = 0,
            rated = 1,
            notRated = 2,
        }
    }
}
