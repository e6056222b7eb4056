/*
 * Static helpers that connect users to a Vitero virtual classroom through an IVirtualClassRoomAPI
 * created by VirtualClassRoomAPIFactory. Two methods build join URLs from a session code.
 * GetVirtualSessionLink first looks up the user's session code for a training and turns any
 * exception into a logged warning. RegisterInVirtualClassRoom registers a user for an activity and
 * turns the join URL it gets back into a session code. On error code 53 it calls
 * AddUserToVirtualClassRoom, which creates and stores a new Vitero ID, and then retries the
 * registration once. Failures come back as an empty string or a failed Result, and every log line
 * starts with GetViteroBanner's tag.
 */
using System;
using log4net;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.Core;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    public class ViteroHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ViteroHelper));

        public enum BannerType
        {
            INFO,
            WARNING,
            ERROR,
        }

        /// <summary>
        /// Has no try/catch, so exceptions from the factory or from BuildJoinURL reach the caller.
        /// </summary>
        public static string GetViteroSessionUrl(string virtualSessionCode, Mandator mandator, AppUser appUser)
        {
            var api = VirtualClassRoomAPIFactory.CreateAPI(mandator, appUser);
            return api.BuildJoinURL(virtualSessionCode);
        }

        /// <summary>
        /// trainings may be outside current sql scope and must be obtained from user mandator - so we use another mandator pass as a parameter
        /// </summary>
        public static string GetVirtualSessionLink(Mandator trainingMandator, AppUser appUser, int user_id, Guid training_id, bool asHtml = true)
        {
            // Stays empty if any of the three steps below throws.
            string SessionLink = string.Empty;
            try
            {
                var api = VirtualClassRoomAPIFactory.CreateAPI(trainingMandator, appUser);
                var UserSession = BOTraining.GetTrainingEventUserSessionCode(user_id, training_id);
                SessionLink = api.BuildJoinURL(UserSession);
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log; the caller just receives the empty
                // link.
                Log.Warn(string.Format("{0}Cannot get virtual session code for user_id [{1}] with training_id [{2}] .\n\r. Exception: {3}",
                  GetViteroBanner(BannerType.WARNING), user_id, training_id, ex.ToString()));
            }

            return SessionLink;
        }

        /// <summary>
        /// Returns the user's session code for the activity, or an empty string on any handled
        /// failure. isTrainer is passed through to every RegisterUser call.
        /// </summary>
        public static string RegisterInVirtualClassRoom(UserModel userModel, IVirtualClassRoomAPI api, string user_id, string group_id, string activity_id, bool isTrainer = false)
        {
            var succeeded = api.RegisterUser(activity_id, user_id, group_id, isTrainer, false, false);
            if (succeeded)
            {
                VirtualClassRoomAPIFactory.CreateUser(Providers.vitero, user_id, userModel);
                var urlString = api.GetJoinURL(activity_id, user_id);
                // A missing URL leaves nothing to extract a session code from, so the error is
                // logged and the method returns empty.
                if (string.IsNullOrEmpty(urlString))
                {
                    Log.Error(GetViteroBanner(BannerType.ERROR) + "Error obtaining the session code for Vitero User '" + user_id + "' in activity id '" + activity_id + "'");
                    return string.Empty;
                }

                return VirtualClassRoomHelper.GetUserSessionCode(urlString, Providers.vitero);
            }
            else
            {
                //we recover from Vitero user_id error #53 -ID already exists
                if (api.LastErrorCode == 53)
                {
                    Log.Info($"{GetViteroBanner(BannerType.INFO)}Attempt to register user with Veldabex ID '{userModel.UserID}' and Vitero ID '{user_id}' in group '{group_id}' \r\n                        failed with error code 53. Generating new user Vitero id and retrying.");
                    // On success r.Value carries the newly created Vitero ID, which replaces
                    // user_id for the rest of this branch.
                    var r = AddUserToVirtualClassRoom(api, userModel);
                    if (r.Success)
                    {
                        Log.Info(
                            $"{GetViteroBanner(BannerType.INFO)}New Vitero ID '{r.Value}' for Veldabex user ID '{userModel.UserID}' successfully created. Retry to add to group '{group_id}'");
                        // Retries only once; if this second registration fails, control falls
                        // through to the final empty return.
                        if (api.RegisterUser(activity_id, r.Value, group_id, isTrainer, false, false))
                        {
                            Log.Info(
                                $"{GetViteroBanner(BannerType.INFO)}User with Veldabex ID '{userModel.UserID}' and Vitero ID '{r.Value}' successfully added to group '{group_id}'");
                            var urlString = api.GetJoinURL(activity_id, r.Value);
                            if (string.IsNullOrEmpty(urlString))
                            {
                                return string.Empty;
                            }

                            return VirtualClassRoomHelper.GetUserSessionCode(urlString, Providers.vitero);
                        }
                        else
                        {
                            Log.Error(
                                $"{GetViteroBanner(BannerType.ERROR)}Request for adding Vitero user ID '{r.Value}' to group id '{group_id}' failed after recreating Vitero user ID for Veldabex user ID '{userModel.UserID}'");
                        }
                    }
                    else
                    {
                        Log.Error(
                            $"{GetViteroBanner(BannerType.ERROR)}Request for re-creating user in Vitero for Veldabex user ID '{userModel.UserID}' failed");
                    }
                }
                else
                {
                    // Any error code other than 53 is logged with the user's name and no retry is
                    // made.
                    Log.Error(
                        $"{GetViteroBanner(BannerType.ERROR)}User {user_id} could not be registered in groupd {group_id} for activity {activity_id} for Veldabex user ID {userModel.UserID} ({userModel.FirstName} {userModel.LastName})");
                }
            }

            // Every failed branch above ends here.
            return string.Empty;
        }

        /// <summary>
        /// Reads userModel.BusinessContact.EMail directly, so userModel and BusinessContact must be
        /// non-null. Returns Ok with the new Vitero ID, or Fail with a message key.
        /// </summary>
        public static Result<string> AddUserToVirtualClassRoom(IVirtualClassRoomAPI api, UserModel userModel)
        {
            // An empty email fails before any API call is made.
            if (string.IsNullOrEmpty(userModel.BusinessContact.EMail)) {
                return Result.Fail<string>("AdminTool.VirtualClassroom.Error.ViteroRequiredUserValueEmpty");
            }
            //normally the assigned userID is Veldabex's ID - but as this reuses an existing ID from earlier instances in Vitero - we generate a new Vitero ID
            var createdVirtualClassRoomUser = VirtualClassRoomAPIFactory.CreateUser(Providers.vitero, string.Empty, userModel);
            // AddUser returns the created ID; a null or empty result means the call failed and
            // LastErrorCode holds the reason.
            var userID = api.AddUser(createdVirtualClassRoomUser, string.Empty);
            if (!string.IsNullOrEmpty(userID))
            {
                // The new ID is recorded on the Veldabex user for the vitero provider before it is
                // returned.
                BOUser.SetVirtualClassroomID(userModel.UserID, userID, Providers.vitero);
                return Result.Ok(userID);
            }

            // Error 303 yields the same message key as an empty email; every other failure falls
            // through to BookingNoPossible.
            if (api.LastErrorCode == 303)
            {
                return Result.Fail<string>("AdminTool.VirtualClassroom.Error.ViteroRequiredUserValueEmpty");
            }

            //some other issue
            return Result.Fail<string>("AdminTool.VirtualClassroom.Error.BookingNoPossible");
        }

        /// <summary>
        /// For example, WARNING gives "VITERO WARNING: "; the trailing space lets the message text
        /// follow directly.
        /// </summary>
        public static string GetViteroBanner(BannerType bannerType)
        {
            var arg = bannerType.ToString();
            return $"VITERO {arg}: ";
        }
    }
}
