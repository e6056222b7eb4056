/*
 * Reads the users attached to an item for a mandator and presents them in one of two forms. One
 * overload builds a list of tutor entries; the other builds a single comma-separated text on a
 * detail item. The list form copies title, names, email, online flag and user id per row and gives
 * online tutors a localized label. The text form joins only the title and names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.Core.Properties;
using Veldabex.Web.UI.ViewModel;
using static Veldabex.Web.UI.ViewModel.Tabs.TutorItemInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadTutorItemInfoProperties
    {
        internal static class Columns
        {
            public const string Title = "Title";
            public const string FirstName = "FirstName";
            public const string LastName = "LastName";
            public const string IsOnline = "IsOnline";
            public const string Email = "Email";
            public const string UserId = "user_id";
        }

        /// <summary>
        /// Appends one entry per user row to props.
        /// </summary>
        public static void Load(Guid id, Guid mandatorId, List<Properties> props)
        {
            DataTable tutors = BOUser.SelectUsersForItem(id, mandatorId);
            foreach (DataRow row in tutors.Rows)
            {
                Properties p = new Properties();
                if (row[Columns.Title] != DBNull.Value)
                {
                    p.Title.SetValue(row[Columns.Title].ToString());
                }
                if (row[Columns.FirstName] != DBNull.Value)
                {
                    p.FirstName.SetValue(row[Columns.FirstName].ToString());
                }
                if (row[Columns.LastName] != DBNull.Value)
                {
                    p.LastName.SetValue(row[Columns.LastName].ToString());
                }
                if (row[Columns.Email] != DBNull.Value)
                {
                    p.Email.SetValue(row[Columns.Email].ToString());
                }
                if(row[Columns.IsOnline] != DBNull.Value)
                {
                    p.IsOnline.SetValue(CommonHelper.GetBool(row[Columns.IsOnline]));
                }

                // Only online tutors get the online label; no label is set for the rest here.
                if (p.IsOnline.Value)
                {
                    p.IsOnline.Label = new PropertyValue<bool?, bool>.Resources("LearnerDesktop.ToggleControl.Text.Online");
                }

                if (row[Columns.UserId] != DBNull.Value)
                {
                    p.UserId.SetValue(CommonHelper.GetInt(row[Columns.UserId]));
                }

                props.Add(p);
            }
        }

        /// <summary>
        /// Overload for the base detail properties: builds one display string instead of entries.
        /// </summary>
        public static void Load(Guid id, Guid mandatorId, BaseDetailItemProperties props)
        {
            DataTable tutors = BOUser.SelectUsersForItem(id, mandatorId);

            // Each present part is prefixed with a space and tutors are separated by commas; for
            // example, parts T, F, L and then G, M give " T F L, G M".
            string text = "";

            bool isFirst = true;
            foreach (DataRow row in tutors.Rows)
            {
                if (!isFirst)
                {
                    text += ",";
                }
                // isFirst turns false after the first row even when all its columns are null, so
                // such a row still adds a separating comma.
                isFirst = false;
                if (row[Columns.Title] != DBNull.Value)
                {
                    text += " " + row[Columns.Title].ToString();
                }
                if (row[Columns.FirstName] != DBNull.Value)
                {
                    text += " " + row[Columns.FirstName].ToString();
                }
                if (row[Columns.LastName] != DBNull.Value)
                {
                    text += " " + row[Columns.LastName].ToString();
                }
            }

            // Set even when no tutors exist, giving an empty string.
            props.TutorInfo.SetValue(text);
        }
    }
}
