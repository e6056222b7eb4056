using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using WELRODOR.Utils;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.Core;
using Veldabex.Core.Enums;
using IActionExecutingUser = Veldabex.BizObjects.ItemBooking.IActionExecutingUser;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    /// <summary>
    /// The context and registrars are set in the constructors and never replaced afterwards.
    /// </summary>
    [Serializable]
    public abstract class TrainingActionBase 
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionBase));
        private readonly TrainingActionContext _trainingActionContext;
        private readonly ITrainingActionRegistrar _registrar;
        private readonly IItemBookingActionRegistrar _bookingRegistrar;
        
        private Func<string, string> _executingUserResourceLookup;
        private Func<string, object[], string> _executingUserFormattedResourceLookup;
        
        /// <summary>
        /// Without injected registrars, the default implementations are created here.
        /// </summary>
        protected TrainingActionBase(TrainingActionContext trainingActionContext)
        {
            _trainingActionContext = trainingActionContext;
            _registrar = new TrainingActionRegistrar();
            _bookingRegistrar = new ItemBookingActionRegistrar();
        }

        protected TrainingActionBase(TrainingActionContext trainingActionContext, ITrainingActionRegistrar registrar, IItemBookingActionRegistrar bookingRegistrar)
        {
            _trainingActionContext = trainingActionContext;
            _registrar = registrar;
            _bookingRegistrar = bookingRegistrar;

        }

        public abstract BOTrainingAction.ActionType ActionType { get; }
        public TrainingActionContext TrainingActionContext => _trainingActionContext;
        public ITrainingActionRegistrar Registrar => _registrar;
        protected IItemBookingActionRegistrar BookingRegistrar => _bookingRegistrar;

        /// <summary>
        /// Subclass constructors must set this before either lookup below or DenyReason/CanExecute
        /// is read, because those dereference it.
        /// </summary>
        protected IActionExecutingUser TrainingActionExecutingUser { get; set; }
        
        protected Func<string, string> ExecutingUserResourceLookup
        {
            get
            {
                // The lookup is built once for the executing user's logon and cached for the
                // lifetime of this instance.
                _executingUserResourceLookup ??= TrainingActionExecutingUser.UserResourceLookup(TrainingActionContext.ExecutingUserLogon);
                return _executingUserResourceLookup;
            }
        }

        protected Func<string, object[], string> ExecutingUserFormattedResourceLookup
        {
            get
            {
                _executingUserFormattedResourceLookup ??= TrainingActionExecutingUser.UserResourceLookupFormat(TrainingActionContext.ExecutingUserLogon);
                return _executingUserFormattedResourceLookup;
            }
        }
        
        public abstract Result<ItemBookingActionResult> Execute();

        /// <summary>
        /// Actions that do not override this report no deny reason.
        /// </summary>
        public virtual BOTrainingAction.TrainingActionDenyReason DenyReason => BOTrainingAction.TrainingActionDenyReason.Unknown;
        public abstract bool CanExecute { get; }

        /// <summary>
        /// Internal method useful to JOIN/REFUSE classes, which uses Vitero API to book user in Virtual Classroom webconference.
        /// </summary>
        /// <param name="affectedUserId">ID of the user, which is being affected (i.g. booked)</param>
        /// <param name="sendingMandator">Mandator executing the Vitero API</param>
        /// <param name="virtualClassroomSessionCodes">list of Virtual Classroom session codes - method will pass it with the session code to chain calls</param>
        /// <param name="executingUserId">ID of the user, which is excuting the action upon the action user (i.g executing booking on the other user)</param>
        /// <returns>User who creates the booking (user themselves or an operator) and Vitero request status as corresponding <see cref="ItemBookingActionResult"/></returns>
        public Result<ItemBookingActionResult> BookUserInVitero(int affectedUserId, Mandator sendingMandator, Dictionary<int, string> virtualClassroomSessionCodes,
            int? executingUserId = null)
        {
            // We are pretty sure that if the training event is not virtual no booking will be done anyway through the Vitero API. This way we would avoid further instanciating functions
            if (TrainingActionContext.TrainingData.IsVirtual)
            {
                // Normally we have an affected user as a target to do the vitero booking for
                AppUser affectedUser = AppUser.Get(affectedUserId, false);

                // However we need also an execing user to check in vitero with which id is allowed to book for a user
                AppUser executingUser = null;
                // Without an executing user, page data and error messages fall back to the
                // affected user.
                if (executingUserId != null) executingUser = AppUser.Get(executingUserId.Value, false);

                IVirtualClassRoomAPI shmApi = VirtualClassRoomAPIFactory.CreateAPI(sendingMandator, affectedUser);

                // Get the virtual classroom id of the affected user eventually
                string affectedUserViteroId = affectedUser.VirtualClassroomId;
                // Setting up the basic attributes of the user model which will be needed when adding the user to vitero classroom
                UserModel user = new UserModel { UserID = affectedUserId };
                // Page data comes from the executing user when there is one, so an operator
                // booking for someone else uses the operator's data.
                user.InitPageData(executingUser ?? affectedUser);

                Result<string> addUserResult;
                // A classroom user is created only when the affected user has no classroom id yet;
                // on failure the error key is localised for whoever is executing.
                if (string.IsNullOrEmpty(affectedUserViteroId))
                {

                    addUserResult = ViteroHelper.AddUserToVirtualClassRoom(shmApi, user);
                    if (addUserResult.Failure)
                    {
                        if (executingUser != null)
                            return Result.Fail<ItemBookingActionResult>(executingUser.ResourceString(addUserResult.Error));
                        return Result.Fail<ItemBookingActionResult>(affectedUser.ResourceString(addUserResult.Error));
                    }
                    affectedUserViteroId = addUserResult.Value;
                }

                // A null ActivityId or GroupId becomes empty, which sends the flow into the error
                // branch below.
                string needViteroIdentifier = TrainingActionContext.TrainingData.ActivityId?.ToString() ?? string.Empty;
                string needIdentifier = TrainingActionContext.TrainingData.GroupId?.ToString() ?? string.Empty;

                if (!string.IsNullOrEmpty(needViteroIdentifier) && !string.IsNullOrEmpty(needIdentifier) &&
                    !string.IsNullOrEmpty(affectedUserViteroId))
                {
                    string sessionCode = ViteroHelper.RegisterInVirtualClassRoom(user, shmApi, affectedUserViteroId, needIdentifier, needViteroIdentifier, false);
                    if (!string.IsNullOrEmpty(sessionCode))
                    {
                        // The caller's dictionary is filled in place. Add throws if it already
                        // holds this user id. A code added here stays even when an error is
                        // returned below.
                        virtualClassroomSessionCodes.Add(user.UserID, sessionCode);
                        log.Info($"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.INFO)}Session code '{sessionCode}' for Vitero User ID '{affectedUserViteroId}' with Veldabex ID '{user.UserID}' generated");
                    }

                    // Code 506 is checked before the general non-zero check so that it gets its
                    // own BookingDoesNotExist message.
                    if(shmApi.LastErrorCode == 506)
                    {
                        if (executingUser != null)
                            return Result.Fail<ItemBookingActionResult>(executingUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.BookingDoesNotExist"));
                        return Result.Fail<ItemBookingActionResult>(affectedUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.BookingDoesNotExist"));
                    }
                    if (shmApi.LastErrorCode != 0)
                    {
                        if (executingUser != null)
                            return Result.Fail<ItemBookingActionResult>(executingUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.ErrorNoBooking"));
                        return Result.Fail<ItemBookingActionResult>(affectedUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.ErrorNoBooking"));
                    }
                }
                else
                {
                    // All three values are logged as JSON so the empty one can be seen.
                    log.Error($"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.ERROR)}Could not execute Vitero booking because at least one of the following properties is null or empty: \r\n" +
                              $"                            {JsonConvert.SerializeObject(new { needViteroIdentifier, needIdentifier, affectedUserViteroId })}");
                    if (executingUser != null)
                        return Result.Fail<ItemBookingActionResult>(executingUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.ErrorNoBooking"));
                    return Result.Fail<ItemBookingActionResult>(affectedUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.ErrorNoBooking"));
                }
            }
            // Non-virtual trainings return Ok without any classroom call. TrainingData must not be
            // null, since IsVirtual is read on it.
            return Result.Ok(new ItemBookingActionResult());
        }

        /// <summary>
        /// Removes/Deletes a webconference to a Vitero User within a Virtual Classroom
        /// </summary>
        public Result<ItemBookingActionResult> CancelUserInVitero(AppUser appUser, Mandator sendingMandator)
        {
            // We are pretty sure that if the training event is not virtual no booking will be done anyway through the Vitero API. This way we would avoid further instanciating functions
            if (TrainingActionContext.TrainingData.IsVirtual)
            {
                IVirtualClassRoomAPI shmApi = VirtualClassRoomAPIFactory.CreateAPI(sendingMandator, appUser);
                // Get the virtual classroom id of the affected user eventually
                string appUserViteroId = appUser.VirtualClassroomId;
                // Setting up the basic attributes of the user model which will be needed when adding the user to vitero classroom
                UserModel user = new UserModel { UserID = appUser.UserId };
                user.InitPageData(appUser);

                Result<string> addUserResult;
                // A user without a classroom id is created first; on failure the error is returned
                // in that user's language.
                if (string.IsNullOrEmpty(appUserViteroId))
                {
                    addUserResult = ViteroHelper.AddUserToVirtualClassRoom(shmApi, user);
                    if(addUserResult.Success) appUserViteroId = addUserResult.Value;
                    else return Result.Fail<ItemBookingActionResult>(appUser.ResourceString(addUserResult.Error));
                }

                string activityId = TrainingActionContext.TrainingData.ActivityId?.ToString() ?? string.Empty;
                // With no activity id or classroom id, nothing is unregistered and the result is
                // still Ok.
                if (!string.IsNullOrEmpty(activityId) && !string.IsNullOrEmpty(appUserViteroId))
                {
                    if (shmApi.UnregisterUser(activityId, appUserViteroId))
                    {
                            log.Info($"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.INFO)}Vitero user '{appUserViteroId}' successfully removed from activity '{activityId}' for training event ID '{TrainingActionContext.ItemId}'");
                    }
                    else if (shmApi.LastErrorCode == 53)
                    {
                        // Error necessary for Bugfix to make User able to cancell Booking after a incorrect removal through training entretainment
                        Result<string> result = ViteroHelper.AddUserToVirtualClassRoom(shmApi, user);
                        // After code 53 is handled here, the method returns Ok without another
                        // unregister call.
                        if (result.Success)
                        {
                            log.Info($"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.INFO)}Non existing user '{appUserViteroId}' added to Vitero in Cancel Action: New ID = '{result.Value}'. Cancelling Veldabex user ID '{user.UserID}' in training ID '{TrainingActionContext.ItemId}'");
                            appUserViteroId = result.Value;       
                        }
                        else return Result.Fail<ItemBookingActionResult>(appUser.ResourceString(result.Error));  
                    }
                    else
                    {
                        // Any other unregister failure returns ErrorUnregistering.
                        return Result.Fail<ItemBookingActionResult>(appUser.ResourceString("LearnerDesktop.Trainings.VirtualTraining.ErrorUnregistering"));
                    }
                }
            }
            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
