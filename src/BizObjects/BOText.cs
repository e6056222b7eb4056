/*
 * Stores and loads per-mandator, per-language texts in the database and fills user placeholders in
 * them. SaveText and GetText store and read a text under a TextType code key through stored
 * procedures. On save, the current path is replaced with the %PATH% token; on load, the token is
 * turned back into the path, so stored text does not depend on where the site runs.
 * DeleteTextPhysical removes a stored text, and ReplaceUserPlaceholders fills in name, title and
 * gender placeholders from the user's data.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Veldabex.DataAccess;

#endregion

namespace Veldabex.BizObjects
{
    [ComVisible(true)]
    public class BOText
    {
        /// <summary>
        /// Ersetzt den Platzhalter, der einen Namen repräsentiert im Text mit einem konkreten Namen.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="user"></param>
        /// <param name="highlightName"></param>
        /// <returns></returns>
        public static string ReplaceUserPlaceholders(string text, AppUser user, bool highlightName = false)
        {
            // Null or empty text is returned unchanged, without reading the user.
            if (!String.IsNullOrEmpty(text))
            {
                // Gender.none yields an empty string; any other value looks up the resource key
                // built from the enum name, for example LearnerDesktop.User.Gender.<value>.
                string gender = user.UserSex == Veldabex.Core.Enums.Gender.none ? String.Empty : user.ResourceString(String.Format("LearnerDesktop.User.Gender.{0}", user.UserSex));

                // In highlight mode each value is HTML-encoded and wrapped in strong tags; the
                // plain branch inserts the raw values. {firstname} is filled from Surname.
                if (highlightName)
                {
                    text = text
                        .Replace("{fullname}", "<strong>" + WebUtility.HtmlEncode(user.FullName) + "</strong>")
                        .Replace("{firstname}", "<strong>" + WebUtility.HtmlEncode(user.Surname) + "</strong>")
                        .Replace("{lastname}", "<strong>" + WebUtility.HtmlEncode(user.Lastname) + "</strong>")
                        .Replace("{title}", "<strong>" + WebUtility.HtmlEncode(user.Title) + "</strong>")
                        .Replace("{gender}", "<strong>" + WebUtility.HtmlEncode(gender) + "</strong>");
                }
                else
                {
                    // Replace is case-sensitive, so only these exact lower-case placeholders are
                    // replaced; any other braces stay in the text.
                    text = text
                        .Replace("{fullname}", user.FullName)
                        .Replace("{firstname}", user.Surname)
                        .Replace("{lastname}", user.Lastname)
                        .Replace("{title}", user.Title)
                        .Replace("{gender}", gender);
                }
            }
            return text;
        }

        /// <summary>
        /// Fügt einen Text ein
        /// </summary>
        /// <param name="codekey">Welche Art von Text</param>
        /// <param name="mandator_id">Mandant</param>
        /// <param name="language_id">Sprache</param>
        /// <param name="text">Text</param>
        /// <param name="currentPath">Pfad</param>
        public static void SaveText(TextType codekey, Guid mandator_id, int language_id, String text, String currentPath, bool addNewLine = false)
        {
            var dbAccess = new DbAccess();
            var prm = new List<SqlParameter>();
            prm.Add(new SqlParameter("@codekey", codekey.ToString()));
            prm.Add(new SqlParameter("@mandator_id", mandator_id));
            prm.Add(new SqlParameter("@language_id", language_id));
            // @addNewLine is only sent when true; otherwise the procedure receives no such
            // parameter.
            if(addNewLine)
            {
                prm.Add(new SqlParameter("@addNewLine", 1));
            }
            // Every occurrence of currentPath becomes %PATH%, and GetText reverses this with
            // DeEscapePath. Example: path /site/a and text "img /site/a/x.png" is saved as "img
            // %PATH%/x.png".
            text = EscapePath(text, currentPath);
            prm.Add(new SqlParameter("@text", text));

            try
            {
                dbAccess.Execute("sp_CreateText", prm);
                
            }
            finally
            {
                // Closes the connection whether or not the procedure throws; exceptions still
                // reach the caller.
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Holt einen Text
        /// </summary>
        /// <param name="codekey">Welche Art von Text</param>
        /// <param name="mandator_id">Mandant</param>
        /// <param name="language_id">Sprache</param>
        /// <param name="currentPath">Pfad</param>
        /// <returns>Der HTML-Text</returns>
        public static String GetText(TextType codekey, Guid mandator_id, int language_id, String currentPath)
        {
            var dbAccess = new DbAccess();
            var prm = new List<SqlParameter>();
            prm.Add(new SqlParameter("@codekey", codekey.ToString()));
            prm.Add(new SqlParameter("@mandator_id", mandator_id));
            prm.Add(new SqlParameter("@language_id", language_id));

            try
            {
                string result = String.Empty;
                var ds = dbAccess.GetDataSetRows("sp_GetText", prm);
                // Only the text column of the first row is used. No row, or any exception, gives
                // an empty string rather than null.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    result = dbAccess.GetDataSetRows("sp_GetText", prm).Tables[0].Rows[0]["text"].ToString();
                }
                else
                {
                    return String.Empty;
                }

                return DeEscapePath(result, currentPath);
            }
            catch
            {
                return String.Empty;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Löscht einen Text physikalisch
        /// </summary>
        /// <param name="codekey">Art des Textes</param>
        /// <param name="mandator_id">Mandant</param>
        /// <param name="language_id">Sprache</param>
        public static void DeleteTextPhysical(TextType codekey, Guid mandator_id, int language_id)
        {
            var dbAccess = new DbAccess();
            var prm = new List<SqlParameter>();
            prm.Add(new SqlParameter("@codekey", codekey.ToString()));
            prm.Add(new SqlParameter("@mandator_id", mandator_id));
            prm.Add(new SqlParameter("@language_id", language_id));

            try
            {
                // The text is keyed by the same three values that SaveText and GetText use.
                dbAccess.Execute("sp_DeleteTextPhysical", prm);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Deescape pfad
        /// </summary>
        /// <param name="text"></param>
        /// <param name="currentPath"></param>
        /// <returns></returns>
        public static string DeEscapePath(string text, string currentPath)
        {
            if (text != null)
            {
                // Null text passes through as null.
                text = text.Replace("%PATH%", currentPath);
            }
            return text;
        }

        /// <summary>
        /// Escapen pfad
        /// </summary>
        /// <param name="text"></param>
        /// <param name="currentPath"></param>
        /// <returns></returns>
        public static string EscapePath(string text, string currentPath)
        {
            // text must be non-null and currentPath non-empty; otherwise String.Replace throws.
            return text.Replace(currentPath, "%PATH%");
        }

        /// <summary>
        /// The procedures receive these members by name through ToString, so renaming a member
        /// changes the stored code key.
        /// </summary>
        public enum TextType
        {
            InfoText,
            HomePageGreeting,
            HomePageShortText,
            OverviewShortText,
            OverviewTextFull,
            EducationCatalogText
        }

    }
}
