using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections.Generic;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using Veldabex;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.BizObjects;
using Veldabex.DataAccess;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using log4net;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.BizObjects.Linker.Generators;

namespace Veldabex.BizObjects.User
{
    [ComVisible(true)]
    public class PasswordManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Result ResetPasswordViaEmail(string mandatorName, string email)
        {
            Result<Mandator> result = BOMandator.GetMandatorByName(mandatorName);
            if (result.Failure)
            {
                return Result.Fail("Login.ResendPassword.Error.MandatorNotFound");
            }

            return ResetPasswordViaEmail(result.Value, email);
        }

        public Result SendUserPasswordResetLink(UserModel userModel, Mandator mandator, string mailTemplateName)
        {
            try
            {
                var languageId = WELRODOR.Utils.CommonHelper.GetInt(userModel.Language_Id, mandator.DefaultLanguageId);
                var affectedUser = new AffectedUser(userModel.UserID, userModel.Logon, userModel.LastName,
                    userModel.FirstName, userModel.Password, languageId,
                    userModel.BusinessContact.EMail, userModel.Mandator_Id, userModel.Gender);

                Result<Guid?> linkResult = BOUser.ApplyUserPasswordResetLinkId(userModel.UserID);
                if (linkResult.Success)
                {
                    if (linkResult.Value != null)
                    {
                        var link = new ResetPasswordLinkGenerator(new Linker.LinkSpecification(), mandator, linkResult.Value.Value, userModel.InstanceLink);
                        var context = new RegistrationMailContext{
                            AffectedUser = affectedUser,
                            Url = mandator.BaseVeldabexUrl + "/" + mandator.Name,
                            ExecutingUserId = mandator.ScriptUser.UserId,
                            ResetPasswordUrl = link.GenerateLink()
                        };
                        var factory = new RegistrationMailFactory();
                        return factory.GetMailSender(mailTemplateName, context).SendEmail(new MailRecipient()
                        {
                            Email = userModel.BusinessContact.EMail, 
                            FirstName = userModel.FirstName,
                            Gender = userModel.Gender, 
                            LanguageId = languageId, 
                            LastName = userModel.LastName,
                            Logon = userModel.Logon, 
                            MandatorId = userModel.Mandator_Id, 
                            UserId = userModel.UserID
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return Result.Fail("Login.ResendPassword.Error.Unknown");
        }

        public Result ResetPasswordViaEmail(Mandator userMandator, string email)
        {
            if (string.IsNullOrEmpty(email) || email.Trim() == string.Empty || !email.Contains("@"))
            {
                return Result.Fail("Login.ResendPassword.Error.InvalidMailAddress");
            }

            Result<List<UserBasicDetails>> userDetails = BOUser.GetUsersByMail(userMandator.Id, email);

            if (userDetails.Failure)
            {
                return Result.Fail("Login.ResendPassword.Error.UserNotFound");
            }

            foreach (var userDetail in userDetails.Value)
            {
                var password = userMandator.GeneratePasswordForUser();
                if (
                    !BOUser.SetUserPassword(userDetail.UserId.Value, password, null, 0, false, null))
                {
                    return Result.Fail("Login.ResendPassword.Error.ResetFailed");
                }

                var emailTemplate = "Login.ResendPassword";
                var userContext = new UserModel()
                {
                    UserID = userDetail.UserId.Value,
                    Logon = userDetail.Logon,
                    LastName = userDetail.LastName,
                    FirstName = userDetail.FirstName,
                    Language_Id = userDetail.LanguageId,
                    Mandator_Id = userMandator.Id,
                    BusinessContact = { EMail = email },
                    Gender = userDetail.Gender,
                    Password = password,
                    InstanceLink = userDetail.InstanceLink
                };
                var userSendResult = SendUserPasswordResetLink(userContext,
                    userMandator, emailTemplate);
                if (!userSendResult.Success)
                {
                    return Result.Fail("Login.ResendPassword.Error.ResetFailed");
                }
            }

            return Result.Ok();
        }

        /// <summary>
        /// Change the calling user’s password
        /// </summary>
        public Result<ChangePasswordResult> ChangePassword(AppUser user, string newPassword,
            string newPasswordConfirmation = null, string oldPassword = null)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            var passwordSettings = new PasswordSettings(user.Mandator.PasswordMinimumLength, user.Mandator.PasswordHistoryLength, user.Mandator.PasswordRequiredChars);
            PasswordCheck passwordCheckResult = new PasswordChecker(passwordSettings).CheckPassword(user, oldPassword, newPassword, newPasswordConfirmation);

            if (passwordCheckResult != PasswordCheck.PASSWORD_ACCEPTED)
            {
                return Result.Fail(ChangePasswordResult.GetResult(passwordSettings, passwordCheckResult, user.ResourceString));
            }

            return SaveUserPassword(user, newPassword, passwordSettings, Database.GetDatabaseTime());
        }

        /// <summary>
        /// Change the password of another user. Triggered by the Admin tool.
        /// </summary>
        public Result<ChangePasswordResult> AdminChangePassword(AppUser selectedUser, string newPassword,
            AppUser adminUser)
        {
            var passwordSettings = new PasswordSettings(selectedUser.Mandator.PasswordMinimumLength, selectedUser.Mandator.PasswordHistoryLength, selectedUser.Mandator.PasswordRequiredChars);
            bool forceEnteringNewPasswordOnLogin = true;
            return SaveUserPassword(selectedUser, newPassword, passwordSettings, null, forceEnteringNewPasswordOnLogin,  adminUser.UserId);
        }

        private static Result<ChangePasswordResult> SaveUserPassword(AppUser user, string newPassword, PasswordSettings passwordSettings, DateTime? passwordChangedDate, bool forceEnteringNewPasswordOnLogin = false, int? adminUserId = null)
        {
            // Save the new password

            if (!BOUser.SetUserPassword(user.UserId, newPassword, Database.GetDatabaseTime(), passwordSettings.PasswordHistoryLength, forceEnteringNewPasswordOnLogin, adminUserId))
            {
                return Result.Fail(ChangePasswordResult.GetResult(passwordSettings, PasswordCheck.PASSWORD_GENERAL_ERROR, user.ResourceString));
            }

            UpdateNetucatePassword(user, newPassword);
            return Result.Ok(ChangePasswordResult.GetResult(passwordSettings, PasswordCheck.PASSWORD_ACCEPTED, user.ResourceString));
        }

        public static void UpdateNetucatePassword(AppUser user, string newPassword)
        {
            if (!user.Mandator.NetucateEnabled || user.Mandator.VirtualClassRoomProvider == Providers.vitero)
            {
                return;
            }

            IVirtualClassRoomAPI virtualClassRoomAPI = VirtualClassRoomAPIFactory.CreateAPI(user.Mandator, user);
            String NetucateUser = virtualClassRoomAPI.GetUserID(user.LogonName, user.Mandator.Name);
            IVirtualClassRoomUser vcrUser = virtualClassRoomAPI.GetUser(NetucateUser);

            if (vcrUser != null)
            {
                vcrUser.Password = newPassword;
                if (!virtualClassRoomAPI.SetPassword(vcrUser, user.Mandator.Name))
                {
                    Log.ErrorFormat(
                        "Call to netucate.SetPassword failed for user '{0}' and mandator '{1}'",
                        vcrUser,
                        user.Mandator.Name);
                }
            }
            else
            {
                Log.WarnFormat("No netucate user found for login '{0}' and mandator '{1}' despite NetucateEnabled being true for this mandator.",
                    user.LogonName, user.Mandator.Name);
            }
        }

        public static string GetPasswordErrorResourceKey(PasswordCheck checkResult)
        {
            switch (checkResult)
            {
                case PasswordCheck.PASSWORD_ACCEPTED:
                    return "";

                case PasswordCheck.PASSWORD_ALREADY_USED:
                    return "ChangePasswordPWDAlreadyUsed";

                case PasswordCheck.PASSWORD_NO_DIGITS:
                    return "ChangePasswordPWDMustContainDigits";

                case PasswordCheck.PASSWORD_NO_LOWERCASE_CHARACTER:
                    return "ChangePasswordPWDMustContainLowercaseCharacters";

                case PasswordCheck.PASSWORD_NO_SPECIAL_CHARACTERS:
                    return "ChangePasswordPWDMustContainSpecialCharacters";

                case PasswordCheck.PASSWORD_NO_UPPERCASE_CHARACTER:
                    return "ChangePasswordPWDMustContainUppercaseCharacters";

                case PasswordCheck.PASSWORD_NOT_LONG_ENOUGH:
                    return "ChangePasswordPWDIsNotLongEnough";

                case PasswordCheck.PASSWORD_OLD_PASSWORD_INCORRECT:
                    return "ChangePasswordWrongOldPassword";

                case PasswordCheck.PASSWORD_CONFIRMATION_DOES_NOT_MATCH:
                    return "ChangePasswordRepeatedPasswordNotEqual";
            }

            return "";
        }

        public static string GetPasswordErrorString(PasswordSettings passwordSettings, PasswordCheck checkResult, Func<string,string> resourceProvider)
        {	
            string resourceKey = GetPasswordErrorResourceKey(checkResult);
            if (checkResult == PasswordCheck.PASSWORD_NOT_LONG_ENOUGH)
            { 
                return String.Format(resourceProvider(resourceKey), passwordSettings.PasswordMinLength); 
            }
            else
            {
                return resourceProvider(resourceKey);  
            }
        }

        public static Guid? GetPasswordResetLinkId(int user_id)
        {
            return BOUser.GetUserPasswordResetLinkId(user_id);
        }

        public static int? GetUserFromPasswordResetLinkId(Guid passwordResetId)
        {
            return BOUser.GetUserFromPasswordResetLinkId(passwordResetId);
        }
    }
}
