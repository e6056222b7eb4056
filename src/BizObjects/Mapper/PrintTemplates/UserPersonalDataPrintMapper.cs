/*
 * Builds the print model for a user's personal-data sheet from a UserModel. It produces a
 * localized print date, fills the description template, copies identity fields and writes business
 * and private contact details into the first slot of each contact list.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Model.PrintModels;

namespace Veldabex.BizObjects.Mapper.PrintTemplates
{
    [ComVisible(true)]
    public class UserPersonalDataPrintMapper : IPrintMapper
    {
        private readonly AppUser _appUser;

        public string TemplateCodeName
        {
            get { return "UserPersonalData"; }
        }

        public UserPersonalDataPrintMapper(AppUser appUser)
        {
            _appUser = appUser;
        }

        /// <summary>
        /// Returns null when the source is not a UserModel, so a caller can tell a wrong input type
        /// from a mapped result.
        /// </summary>
        public object Map<TSource>(TSource source)
        {
            var user = source as UserModel;

            if (user == null)
            {
                return null;
            }

            var userPersonalData = new UserPersonalDataPrintModel
                                       {
                                           PrintDate = String.Format("{0}: {1}", _appUser.ResourceString("UserPersonalData.PrintDate"), DateTime.Now.Date.ToString(_appUser.ResourceString("ShortDateFormatString")))
                                       };

            userPersonalData.Description = _appUser.ResourceString("UserPersonalData.Description");
            // The localized template's {firstname}, {lastname}, {username} and {mandatorname}
            // placeholders are replaced one after another. A placeholder that is not in the
            // template is simply left unchanged.
            userPersonalData.Description = userPersonalData.Description.Replace("{firstname}", user.FirstName);
            userPersonalData.Description = userPersonalData.Description.Replace("{lastname}", user.LastName);
            userPersonalData.Description = userPersonalData.Description.Replace("{username}", user.Logon);
            var mandator = BOMandator.GetMandator(user.Mandator_Id);
            // When the mandator lookup returns null, the mandator name becomes an empty string.
            var mandatorName = mandator != null ? mandator.Name : "";
            userPersonalData.Description = userPersonalData.Description.Replace("{mandatorname}", mandatorName);

            userPersonalData.FirstName = user.FirstName;
            userPersonalData.LastName = user.LastName;
            // A Gender value of 0 prints as empty. Any other value is turned into a resource key
            // through its ToString, for example "AdminTool.Teilnehmer.Geschlecht.Male" for an enum
            // member named Male.
            userPersonalData.Gender = (int)user.Gender == 0 ? string.Empty : _appUser.ResourceString(string.Format("AdminTool.Teilnehmer.Geschlecht.{0}",user.Gender));
            userPersonalData.EmployeeID = user.InternalID;
            userPersonalData.RegisterNumber = user.ExternalID;
            userPersonalData.Birthday = user.Birthday != null ? user.Birthday.ToString() : "";

            userPersonalData.BussinessContacts[0].Country = user.BusinessContact.CountryValue != null ? user.BusinessContact.CountryValue.ToString() : "";
            userPersonalData.BussinessContacts[0].Email = user.BusinessContact.EMail;
            userPersonalData.BussinessContacts[0].Mobile = user.BusinessContact.Mobile;
            userPersonalData.BussinessContacts[0].Phone = user.BusinessContact.Phone;
            // Street and number are joined with a single space, so if both are empty the result is
            // one space rather than an empty string.
            userPersonalData.BussinessContacts[0].StreetAndNumber = user.BusinessContact.Street + " " + user.BusinessContact.Number;
            userPersonalData.BussinessContacts[0].Town = user.BusinessContact.Town;
            userPersonalData.BussinessContacts[0].ZipCode = user.BusinessContact.ZipCode;

            // Country is printed through ToString of CountryValue when it has a value and is
            // otherwise left empty. The private block follows the same rules as the business block
            // above.
            userPersonalData.PrivateContacts[0].Country = user.PrivateContact.CountryValue != null ? user.PrivateContact.CountryValue.ToString() : "";
            userPersonalData.PrivateContacts[0].Email = user.PrivateContact.EMail;
            userPersonalData.PrivateContacts[0].Mobile = user.PrivateContact.Mobile;
            userPersonalData.PrivateContacts[0].Phone = user.PrivateContact.Phone;
            userPersonalData.PrivateContacts[0].StreetAndNumber = user.PrivateContact.Street + " " + user.PrivateContact.Number;
            userPersonalData.PrivateContacts[0].Town = user.PrivateContact.Town;
            userPersonalData.PrivateContacts[0].ZipCode = user.PrivateContact.ZipCode;

            return userPersonalData;
        }
    }
}
