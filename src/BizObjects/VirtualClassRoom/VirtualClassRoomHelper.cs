using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Web;
using Veldabex.Core;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    /// <summary>
    /// What the virtual class room clients (<see cref="ViteroAPI"/>, <see cref="NetucateAPIV3"/>) share: the user data of their requests,
    /// the login names and passwords of Veldabex users in the class room, and the session code of a join URL.
    /// </summary>
    /// <remarks>
    /// The request templates are the resources "Netucate.Resources.*.xml" (folder Netucate/Resources): the netucate templates carry the placeholders $loginName$ and $password$ and an attribute moreAttributes=""
    /// that stands for the user's further attributes; the vitero templates carry the placeholders $username$, $surname$, $firstname$, $email$
    /// and an element &lt;moreParameters /&gt; that stands for the user's further elements.
    /// </remarks>
    public static class VirtualClassRoomHelper
    {
        private const string NetucateMoreAttributes = "moreAttributes=\"\"";
        private const string ViteroMoreParameters = "<moreParameters />";

        /// <summary>
        /// Fills the user's data into a netucate (API V3) request: login name (<see cref="ConvertLoginName"/>), password (the user's own if it has
        /// one, else <see cref="GetPasswordForUser"/>; a user without login name gets none, which the service rejects) and the attributes
        /// FirstName, LastName and Email (those with a value).
        /// </summary>
        public static void AddUserAttributes(StringBuilder request, IVirtualClassRoomUser user, Mandator mandator, string mandatorName)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (user == null)
                throw new ArgumentNullException("user");

            string loginName = ConvertLoginName(user.UserName, mandator, mandatorName);
            string password = !string.IsNullOrEmpty(user.Password) || string.IsNullOrEmpty(loginName)
                ? user.Password ?? string.Empty
                : GetPasswordForUser(loginName, mandator.NetucateVersion);

            request.Replace("$loginName$", EscapeXml(loginName));
            request.Replace("$password$", EscapeXml(password));

            var attributes = new List<string>();
            AddAttribute(attributes, "FirstName", user.FirstName);
            AddAttribute(attributes, "LastName", user.Surname);
            AddAttribute(attributes, "Email", user.Email);
            request.Replace(NetucateMoreAttributes, string.Join(" ", attributes));
        }

        /// <summary>
        /// Fills the user's data into a vitero request: user name (<see cref="ConvertLoginName"/>), surname, first name and email, and the
        /// further elements that have a value (locale, title, company, timezone, phone, fax, mobile, country, zip, city, street), in the order
        /// of vitero's user schema.
        /// </summary>
        public static void AddUserElements(StringBuilder request, IVirtualClassRoomUser user, Mandator mandator, string mandatorName)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (user == null)
                throw new ArgumentNullException("user");

            request.Replace("$username$", EscapeXml(ConvertLoginName(user.UserName, mandator, mandatorName)));
            request.Replace("$surname$", EscapeXml(user.Surname ?? string.Empty));
            request.Replace("$firstname$", EscapeXml(user.FirstName ?? string.Empty));
            request.Replace("$email$", EscapeXml(user.Email ?? string.Empty));

            var elements = new StringBuilder();
            AddElement(elements, "locale", user.Locale);
            AddElement(elements, "title", user.Title);
            AddElement(elements, "company", user.Company);
            AddElement(elements, "timezone", user.TimeZone);
            AddElement(elements, "phone", user.Phone);
            AddElement(elements, "fax", user.Fax);
            AddElement(elements, "mobile", user.Mobile);
            AddElement(elements, "country", user.Country);
            AddElement(elements, "zip", user.Zip);
            AddElement(elements, "city", user.City);
            AddElement(elements, "street", user.Street);
            request.Replace(ViteroMoreParameters, elements.ToString());
        }

        /// <summary>
        /// The login name of a Veldabex user in the class room. A class room account can hold the users of several mandators, whose login
        /// names are unique only within their mandator: the users of the account's own mandator keep their login name, those of another
        /// mandator get it as "mandator\login" (the form of <see cref="AppUser.LogonName"/>).
        /// </summary>
        /// <param name="loginName">the login, or the logon "mandator\login"</param>
        /// <param name="mandator">the mandator whose class room account is used</param>
        /// <param name="mandatorName">the user's mandator; empty: the mandator named in <paramref name="loginName"/>, else the account's own</param>
        public static string ConvertLoginName(string loginName, Mandator mandator, string mandatorName)
        {
            if (string.IsNullOrEmpty(loginName))
                return loginName ?? string.Empty;

            string login = loginName;
            string userMandatorName = mandatorName;
            int separator = loginName.LastIndexOf('\\');
            if (separator >= 0)
            {
                login = loginName.Substring(separator + 1);
                if (string.IsNullOrEmpty(userMandatorName))
                    userMandatorName = loginName.Substring(0, separator);
            }

            if (string.IsNullOrEmpty(userMandatorName)
                || (mandator != null && string.Equals(userMandatorName, mandator.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return login;
            }
            return userMandatorName + "\\" + login;
        }

        /// <summary>
        /// The password a user has in the class room. Users never type it (they enter the class room through the login and join URLs the
        /// clients ask for), so it is derived from the login name with the application's key (<see cref="Cryptor.Encrypt(string)"/>): the same
        /// for the same login, and not to be guessed without the key. Every netucate API version takes such a password, so
        /// <paramref name="netucateVersion"/> changes nothing.
        /// </summary>
        public static string GetPasswordForUser(string loginName, string netucateVersion)
        {
            if (string.IsNullOrEmpty(loginName))
                throw new ArgumentException("A password needs a login name.", "loginName");

            return Cryptor.Encrypt(loginName.ToLowerInvariant());
        }

        /// <summary>
        /// The session code in a join URL of the provider (query parameter "sessionCode" of vitero's start page, "code" of netucate's);
        /// empty if the URL has none.
        /// </summary>
        public static string GetUserSessionCode(string joinURL, Providers provider)
        {
            if (string.IsNullOrEmpty(joinURL))
                return string.Empty;

            int queryStart = joinURL.IndexOf('?');
            if (queryStart < 0)
                return string.Empty;

            string query = joinURL.Substring(queryStart + 1);
            int fragmentStart = query.IndexOf('#');
            if (fragmentStart >= 0)
                query = query.Substring(0, fragmentStart);

            NameValueCollection parameters = HttpUtility.ParseQueryString(query);
            string[] names = provider == Providers.netucate
                ? new[] { "code", "sessionCode" }
                : new[] { "sessionCode", "code" };
            foreach (string name in names)
            {
                string value = parameters[name];
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return string.Empty;
        }

        private static void AddAttribute(List<string> attributes, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                attributes.Add(name + "=\"" + EscapeXml(value) + "\"");
        }

        private static void AddElement(StringBuilder elements, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                elements.Append('<').Append(name).Append('>').Append(EscapeXml(value)).Append("</").Append(name).Append('>');
        }

        private static string EscapeXml(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }
    }
}
