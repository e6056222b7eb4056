using System;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.VirtualClassRoom.Netucate;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    /// <summary>
    /// Creates the client of the virtual class room provider a mandator is configured for (<see cref="Mandator.VirtualClassRoomProvider"/>),
    /// and the provider's user objects. Creating a client makes no request: the clients talk to their service only when their members are called.
    /// </summary>
    public static class VirtualClassRoomAPIFactory
    {
        /// <summary>
        /// The client of the mandator's virtual class room; null if the mandator has none (<see cref="Providers.none"/>).
        /// </summary>
        /// <param name="mandator">the mandator whose virtual class room settings (URL, customer, registrar) are used</param>
        /// <param name="appUser">the user the client works for (texts of progress messages); may be null</param>
        public static IVirtualClassRoomAPI CreateAPI(Mandator mandator, AppUser appUser)
        {
            if (mandator == null)
                throw new ArgumentNullException("mandator");

            switch (mandator.VirtualClassRoomProvider)
            {
                case Providers.vitero:
                    return new ViteroAPI(mandator, appUser);
                case Providers.netucate:
                    return new NetucateAPIV3(mandator, appUser);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The user of the provider's virtual class room that stands for the Veldabex user <paramref name="userModel"/>.
        /// </summary>
        /// <param name="provider">the provider the user is meant for</param>
        /// <param name="userID">the user's id in the virtual class room; empty for a user that is still to be added</param>
        /// <param name="userModel">the Veldabex user (login, names, business contact, language)</param>
        public static IVirtualClassRoomUser CreateUser(Providers provider, string userID, UserModel userModel)
        {
            if (userModel == null)
                throw new ArgumentNullException("userModel");

            BOUser.ContactData contact = userModel.BusinessContact;
            switch (provider)
            {
                case Providers.vitero:
                    return new ViteroUser(userID ?? string.Empty, userModel.Logon, userModel.FirstName, userModel.LastName, contact.EMail)
                    {
                        Title = userModel.Title,
                        Company = userModel.Company,
                        Locale = GetLocale(userModel.Language_Id),
                        Phone = contact.Phone,
                        Mobile = contact.Mobile,
                        Street = ((contact.Street ?? string.Empty) + " " + (contact.Number ?? string.Empty)).Trim(),
                        Zip = contact.ZipCode,
                        City = contact.Town,
                        Country = contact.CountryValue.HasValue ? contact.CountryValue.Value.ToString() : string.Empty
                    };
                case Providers.netucate:
                    return new NetucateUserV3(userID ?? string.Empty, userModel.Logon, userModel.FirstName, userModel.LastName, contact.EMail,
                        VirtualClassRoomUserRoleType.user);
                default:
                    throw new ArgumentOutOfRangeException("provider", provider, "There are no users without a virtual class room provider.");
            }
        }

        /// <summary>
        /// The class room locale of a Veldabex language (as the user synchronisation of <see cref="ViteroAPI"/> maps it): German, French, else English.
        /// </summary>
        private static string GetLocale(int? languageId)
        {
            switch (languageId)
            {
                case null:
                case 1031:
                    return "de";
                case 1036:
                    return "fr_FR";
                default:
                    return "en";
            }
        }
    }
}
