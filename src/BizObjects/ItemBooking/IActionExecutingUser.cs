using System;
using System.Data;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking
{
    /// <summary>
    /// The user who executes an item or training action: his rights, resources and data, looked up by his logon.
    /// </summary>
    [ComVisible(true)]
    public interface IActionExecutingUser
    {
        bool UserHasFunction(string userLogon, Function functionToCheck);

        Mandator ActionMandator(Guid mandatorId);

        AppUser ExecutingUser(string userLogon);

        Func<string, string> UserResourceLookup(string userLogon);

        Func<string, object[], string> UserResourceLookupFormat(string userLogon);

        Func<DataRow, string, string> UserGetDateTimeString(string userLogon);

        int UserId(string userLogon);

        void LogAction(Guid mandatorId, string userLogon, EnumAction action, string description, int executionTimeMs = 0, Guid? entityKeyA = null, Guid? entityKeyB = null, int? executedUserId = null, int? effectedObjectIntId2 = null);
    }
}
