using Veldabex.Core.Enums;
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.ItemBooking
{
    /// <summary>
    /// Stateless wrapper around AppUser: every method looks the user up again by logon, so nothing
    /// is cached between calls and each call reflects the stored user at that moment.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class ActionExecutingUser : IActionExecutingUser
    {
        /// <summary>
        /// Check if AppUser has function
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <param name="functionToCheck">Function to be checked</param>
        /// <returns>Return true if AppUser has Function (directly assigned or for a Role)</returns>
        public bool UserHasFunction(string userLogon, Function functionToCheck)
        {
            // True when the function is granted directly or through one of the user's roles, as
            // AppUser.HasFunction decides.
            return AppUser.Get(userLogon).HasFunction(functionToCheck);
        }

        /// <summary>
        /// Get Mandator infomation
        /// </summary>
        /// <param name="mandatorId">Mandator Id</param>
        /// <returns>Return an instance of Mandator by given Mandator Id</returns>
        public Mandator ActionMandator(Guid mandatorId)
        {
            return BOMandator.GetMandator(mandatorId);
        }

        /// <summary>
        /// Get user full name (title + firstname + lastname)
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <returns>Name of the user</returns>
        public string UserFullName(string userLogon)
        {
            return AppUser.Get(userLogon).FullName;
        }

        /// <summary>
        /// Get an AppUser object
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <returns>Return an instance of AppUser</returns>
        public AppUser ExecutingUser(string userLogon)
        {
            return AppUser.Get(userLogon);
        }

        /// <summary>
        /// Get user resource by language
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <returns><see cref="AppUser.ResourceString"/></returns>
        public Func<string, string> UserResourceLookup(string userLogon)
        {
            // The user is resolved once here, and the delegate returned below stays bound to this
            // instance.
            var appUser = AppUser.Get(userLogon);

            // A method-group delegate captures this AppUser object, so every later lookup through
            // it uses this user's language, not the user at call time.
            return appUser.ResourceString;
        }

        /// <summary>
        /// Formats the value of the resource string using the AppUser's culture
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <returns><see cref="AppUser.ResourceStringFormat"/></returns>
        public Func<string, object[], string> UserResourceLookupFormat(string userLogon)
        {
            var appUser = AppUser.Get(userLogon);

            // Bound to this AppUser instance like UserResourceLookup, so formatting keeps using
            // the culture of the user loaded here.
            return appUser.ResourceStringFormat;
        }

        /// <summary>
        /// Get Formatted datetime string
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <returns><see cref="AppUser.GetDateTimeString"/></returns>
        public Func<DataRow, string, string> UserGetDateTimeString(string userLogon)
        {
            var appUser = AppUser.Get(userLogon);

            // Bound to the AppUser loaded above; the returned function formats with that user's
            // settings.
            return appUser.GetDateTimeString;
        }

        /// <summary>
        /// Get Id of given AppUser
        /// </summary>
        /// <param name="userLogon">Login for AppUser</param>
        /// <returns>Id of given AppUser</returns>
        public int UserId(string userLogon)
        {
            var appUser = AppUser.Get(userLogon);

            return appUser.UserId;
        }

        /// <summary>
        /// Log an actions to database
        /// </summary>
        /// <param name="mandatorId">Mandator id</param>
        /// <param name="userLogon">Login for AppUser</param>
        /// <param name="action">type of the action</param>
        /// <param name="description">Detail of the action (in JSON format)</param>
        /// <param name="executionTimeMs">Execution time in milliseconds</param>
        /// <param name="effectedObjectId">Id of the effected object</param>
        /// <param name="effectedObjectId2">Another id of the effected object</param>
        /// <param name="effectedObjectIntId">Int Id of the effected object</param>
        /// <param name="effectedObjectIntId2">Second Int Id of the effected object</param>
        public void LogAction(Guid mandatorId, string userLogon, EnumAction action, string description, int executionTimeMs = 0, Guid? effectedObjectId = null, Guid? effectedObjectId2 = null, int? effectedObjectIntId = null, int? effectedObjectIntId2 = null)
        {
            // The log entry is keyed by the numeric user id, so the logon must be resolved first.
            var appUser = AppUser.Get(userLogon);
            // The optional ids and the execution time are passed through unchanged; null ids stay
            // null.
            AppUser.LogAction(mandatorId, appUser.UserId, action, description, executionTimeMs, effectedObjectId, effectedObjectId2, effectedObjectIntId, effectedObjectIntId2);
        }
    }
}
