/*
 * Builds the print model for one user's German IDD documentation for one qualification. The header
 * holds the user's name and business address, and each credit-point entry that has education time
 * becomes one row. User data comes from UserModel.InitPageData and credit points from
 * BOCreditPoints over a calendar-year window. Each row's provider is the mandator's configured
 * provider, or the organizer of the item for external entries.
 */
using System;
using System.Data;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Model.PrintModels;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.BizObjects.Mapper.PrintTemplates
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class GermanIddPrintMapper : IPrintMapper
    {
        /// <summary>
        /// Input for Map: Year sets the calendar-year window of credit points (a null Year widens
        /// it, see Map), and UserId and QualificationId choose whose entries and which
        /// qualification.
        /// </summary>
        [Serializable]
        public class GermanIddSource
        {
            public int? Year { get; set; }
            public int UserId { get; set; }
            public Guid QualificationId { get; set; }
        }

        private readonly AppUser _appUser;

        public string TemplateCodeName
        {
            get { return "GermanIddDocumentation"; }
        }

        public GermanIddPrintMapper(AppUser appUser)
        {
            _appUser = appUser;
        }

        /// <summary>
        /// Fills a SingleUserGermanIddPrintModel in three steps: the title and user name, then the
        /// business address, then one education row per qualifying credit-point entry.
        /// </summary>
        public object Map<TSource>(TSource source)
        {
            var printSource = source as GermanIddSource;
            var model = new SingleUserGermanIddPrintModel();

            // The year is passed as the format argument of the localized title resource, so a null
            // Year gives whatever that resource yields for a null argument.
            model.TemplateTitle = _appUser.ResourceStringFormat(TemplateCodeName + ".TemplateTitle", printSource.Year);

            var user = new UserModel { UserID = printSource.UserId };
            user.InitPageData(_appUser);
            // The ", " separator appears only when both names are present. A last name alone gives
            // just that name, and no names give an empty string.
            if (String.IsNullOrEmpty(user.LastName) || String.IsNullOrEmpty(user.FirstName))
            {
                model.UserName = String.Format("{0}{1}", user.LastName, user.FirstName);
            }
            else
            {
                model.UserName = String.Format("{0}, {1}", user.LastName, user.FirstName);
            }

            // Without a business contact, the address, phone and email fields keep the model's
            // defaults. Street and number follow the same separator rule as the name.
            if (user.BusinessContact != null)
            {
                if (String.IsNullOrEmpty(user.BusinessContact.Street) || String.IsNullOrEmpty(user.BusinessContact.Number))
                {
                    model.StreetAndNumber = String.Format("{0}{1}", user.BusinessContact.Street, user.BusinessContact.Number);
                }
                else
                {
                    model.StreetAndNumber = String.Format("{0}, {1}", user.BusinessContact.Street, user.BusinessContact.Number);
                }
                model.ZipCode = user.BusinessContact.ZipCode;
                model.Town = user.BusinessContact.Town;
                model.Phone = user.BusinessContact.Phone;
                model.Email = user.BusinessContact.EMail;
            }

            // Search for all confirmed entries from selected user, selected qualification in the selected year
            var from = new DateTime(printSource.Year ?? 2000, 1, 1);
            // The window runs from 1 January of Year up to 1 January of Year+1, so 2023 covers all
            // of 2023. A null Year makes Year + 1 null too, so the window runs from 2000 up to 1
            // January of next year.
            var to = new DateTime(printSource.Year + 1 ?? DateTime.Now.Year + 1, 1, 1);
            var creditPoints = BOCreditPoints.GetUsersCreditPoints(printSource.UserId, from, to, printSource.QualificationId, false);

            var externalEducationProvider = String.Empty;
            DataRow mandatorInfoRow = BOMandator.MandantInfo(_appUser.MandantId);
            // The mandator's educationProvider is read only when the row exists and has that
            // column. Otherwise the default provider stays empty.
            if (mandatorInfoRow != null && mandatorInfoRow.Table.Columns.Contains("educationProvider"))
            {
                externalEducationProvider = mandatorInfoRow["educationProvider"].ToString();
            }

            foreach (DataRow row in creditPoints.Rows)
            {
                // Only entries whose education time is above 0 become rows.
                if (row["educationTime"].GetInt(0) > 0)
                {
                    string educationProvider = externalEducationProvider;
                    // An external entry replaces the default provider with its item's organizer,
                    // but only when the item row is found and the organizer is non-empty.
                    if (row["isExternal"].GetBool(false))
                    {
                        DataRow externalItemRow = BOExternalItems.SelectItem(row["item_id"].GetGuid());
                        if (externalItemRow != null
                            && externalItemRow["organizer"] != null
                            && !String.IsNullOrEmpty(externalItemRow["organizer"].ToString()))
                        {
                            educationProvider = externalItemRow["organizer"].ToString();
                        }
                    }
                    // When the mandator removes times from education history, options with
                    // TimeFormat null are passed. Otherwise null options leave the formatter's
                    // default format.
                    string date = DateRangeFormatter.FormatDateRange(row, "startDate", "endDate",_appUser.Mandator.RemoveTimeFromDatesInEducationHistory ? new DateRangeFormatOptions { TimeFormat = null } : null);

                    // EducationTime turns minutes into hours:minutes, so 135 gives 2:15 and 45
                    // gives 0:45.
                    model.EducationTimes.Add(new SingleUserGermanIddPrintModel.EducationTimeItem
                    {
                        ItemTitle = (row["titleForLearners"]).ToString(),
                        Date = date,
                        EducationTime = String.Format("{0}:{1:00}", row["educationTime"].GetInt(0) / 60, row["educationTime"].GetInt(0) % 60),
                        EducationProvider = educationProvider
                    });
                }
            }

            return model;
        }
    }
}
