/*
 * Fetches a user's Wiederholungsliste from the mandator's test system over HTTP as an XML report
 * whose root is qti_result_report. It then matches each test's section references against catalog
 * entries from the database and returns the matches as rows of a DataSet. LoadWiederholungsliste
 * does the request and the parsing, and calls SelectItemsFromCatalogEntries once per test item.
 * SelectForThemaName builds on it: it drops rows of other themes and adds a table with one row per
 * test. The remaining static methods build test-system URLs from mandator settings with the user
 * ID filled in, supply the credentials the request uses, and run a configured user import program.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Xml;
using Veldabex.DataAccess;

#endregion

#pragma warning disable 1591
namespace Veldabex.BizObjects
{
    /// <summary>
    ///     Eigenschaften des Objekts Testergebnis im TAS.
    /// </summary>
    [ComVisible(true)]
    public class BOTestsystem
    {
        /// <summary>
        /// Used only by ExternalUserImport, to record import runs that fail.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOTestsystem));

        /// <summary>
        ///     Holt die Testergebnisliste des Anwenders aus dem Testsystem.
        /// </summary>
        /// <param name="appUser">Der gewünschte Anwender.</param>
        /// <param name="theme_id">Die ID des Themas.</param>
        /// <param name="iLatestTest">Die 0-basierte Nummer des neusten Tests in der returnierten DataTable.</param>
        /// <returns>Eine Typisierte DataTable-Liste der Testergebnisse im Datenformat des TAS-Ergebnisformates.</returns>
        public static DataSet LoadWiederholungsliste(AppUser appUser, Guid theme_id, out int iLatestTest)
        {
            // The address comes from the mandator's internal test-system URL, and the user's
            // DescUserCn is put into it (see GetWiederholungslisteURL).
            string sUrl = GetWiederholungslisteURL(appUser.DescUserCn, appUser.Mandator,
                appUser.Mandator.TestsystemUrlInternal);

            //Daten vom Testsystem holen
            XmlNode xnxResult = null;
            XmlNode xnxResultItem = null;
            XmlNode xnxNode = null;
            DataRow myDrdRow;
            string localASITitle = null;
            string localIdent = null;
            string sTestDate = null;
            string sTestDateAsNumber = null;
            int iTestNr = 0;
            int iItemCount = 0;
            int iLoopTest = 0;
            DateTime latestTestDate = DateTime.MinValue;
            DataSet resultTable;
            // -1 means no test was found; otherwise this becomes the zero-based position among the
            // test items that produced rows.
            iLatestTest = -1;
            // When set, entry titles come from the section titles in the XML instead of the
            // catalog's subTitle column.
            bool bTitleFromTable = appUser.Mandator.TestsystemWiederholungslisteShowTitleFromTAS;

            // HttpContext.Current must be non-null here, so this method only runs inside an
            // ASP.NET request.
            HttpContext.Current.Trace.Write("Begin WebRequest.Create");
            HttpWebRequest webrqtRequest = (HttpWebRequest)WebRequest.Create(sUrl);
            HttpContext.Current.Trace.Write("End WebRequest.Create");
            webrqtRequest.Credentials = GetCredentials(appUser.Mandator);
            HttpContext.Current.Trace.Write("Begin WebRequest.GetResponse");
            // GetResponse throws a WebException on connection failures and error status codes; it
            // is not caught here and reaches the caller.
            HttpWebResponse webrspResponse = (HttpWebResponse)webrqtRequest.GetResponse();
            HttpContext.Current.Trace.Write("End WebRequest.GetResponse");
            // The body is decoded with Encoding.Default, not with any charset the response
            // declares.
            StreamReader strrdrtResponse =
                new StreamReader(webrspResponse.GetResponseStream(), Encoding.Default);
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, the XmlDocument does not fetch external DTDs or entities
            // referenced by the response.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(strrdrtResponse.ReadToEnd());
            strrdrtResponse.Close();

            XmlNode xnxRoot = null;
            // Only top-level children are checked; a document without qti_result_report yields
            // null rather than an empty DataSet.
            foreach (XmlNode xnxTmp in xmlDocument.ChildNodes)
                if (xnxTmp.Name.Equals("qti_result_report"))
                {
                    xnxRoot = xnxTmp;
                    break;
                }

            if (xnxRoot == null) return null;

            xnxResult = null;
            // Only the first result element is used; any later ones are ignored.
            foreach (XmlNode xnxTmp in xnxRoot.ChildNodes)
                if (xnxTmp.Name.Equals("result"))
                {
                    xnxResult = xnxTmp;
                    break;
                }

            if (xnxResult == null) return null;

            // The column names are read by SelectForThemaName. EntryThemeId is typed Guid so that
            // it can be compared with theme_id directly.
            resultTable = new DataSet();
            DataTable dttbl = new DataTable("Result");
            dttbl.Columns.Add("TestName", typeof(string));
            dttbl.Columns.Add("TestNr", typeof(int));
            dttbl.Columns.Add("TestDate", typeof(string));
            dttbl.Columns.Add("TestDateAsNumber", typeof(string));
            dttbl.Columns.Add("TestIdent", typeof(string));
            dttbl.Columns.Add("EntryTitle", typeof(string));
            dttbl.Columns.Add("EntryCatalogID", typeof(string));
            dttbl.Columns.Add("EntryTheme", typeof(string));
            dttbl.Columns.Add("EntryThemeId", typeof(Guid));
            dttbl.Columns.Add("EntryThemeEncoded", typeof(string));
            dttbl.Columns.Add("ref_id", typeof(string));
            resultTable.Tables.Add(dttbl);

            // Counts only the test items that end up contributing rows; this is the index reported
            // through iLatestTest.
            int iPosition = 0;
            // Children are walked from last to first, so the last test item in the XML gets TestNr
            // 0.
            for (int iCount = xnxResult.ChildNodes.Count - 1; iCount >= 0; iCount--)
            {
                // Created anew for each test item, so section titles from one test never feed
                // another test's rows.
                Hashtable hashTitles = null;

                if (bTitleFromTable)
                {
                    hashTitles = new Hashtable();
                }

                xnxResultItem = xnxResult.ChildNodes[iCount];
                bool bItemAdded = false;
                // Attribute names are compared in lower case, so ASI_TITLE and asi_title match
                // alike.
                foreach (XmlAttribute xmlElement in xnxResultItem.Attributes)
                    switch (xmlElement.Name.ToLower())
                    {
                        //TestBezeichnung
                        case "asi_title":
                            localASITitle = xmlElement.InnerText;
                            break;
                        //ID des Tests im TAS
                        case "ident":
                            localIdent = xmlElement.InnerText;
                            break;
                    }

                //Durchführung des Tests
                int iMaxIndex = -1;
                // Looks for the item's date child. iMaxIndex stays -1 unless this item's date is
                // later than every date seen in earlier items.
                for (iLoopTest = 0; iLoopTest < xnxResultItem.ChildNodes.Count; iLoopTest++)
                {
                    xnxNode = xnxResultItem.ChildNodes[iLoopTest];
                    if (xnxNode.Name.ToLower() == "date")
                    {
                        if (xnxNode.InnerText != null)
                        {
                            if (xnxNode.InnerText.Length > 0)
                            {
                                // DateTime.Parse uses the current thread culture and throws on
                                // text it cannot read, which aborts the whole call.
                                DateTime newDate = DateTime.Parse(xnxNode.InnerText);
                                if (latestTestDate < newDate)
                                {
                                    latestTestDate = newDate;
                                    // Recorded before it is known whether this item adds rows; it
                                    // only reaches iLatestTest further down if rows are added.
                                    iMaxIndex = iPosition;
                                }

                                // "g" gives the short date plus short time in the user's culture,
                                // for display.
                                sTestDate = newDate.ToString("g", appUser.CultureInfo);
                                // Twelve digits of year, month, day, hour and minute, so numeric
                                // order and string order follow time order; SelectForThemaName
                                // parses this value as a long.
                                sTestDateAsNumber = newDate.ToString("yyyyMMddHHmm");
                                iLoopTest = xnxResult.ChildNodes.Count;
                            }
                            else
                            {
                                sTestDate = "";
                            }
                        }
                        else
                        {
                            sTestDate = "";
                        }
                    }
                }

                // This item's rows are inserted starting at the current row count, so they land in
                // order after the rows of all earlier items.
                iItemCount = dttbl.Rows.Count;

                // Collects this item's section references as catalog:ident_ref pairs separated by
                // semicolons, the format passed to the stored procedure.
                StringBuilder builder = new StringBuilder(2048);

                foreach (XmlNode result in xnxResultItem.ChildNodes)
                {
                    string sectionTitle = string.Empty;
                    string catalog = string.Empty;
                    string identRef = string.Empty;
                    if (result.Name.ToLower() == "section_result")
                    {
                        foreach (XmlAttribute xmlElement in result.Attributes)
                            switch (xmlElement.Name.ToLower())
                            {
                                //TestBezeichnung
                                case "asi_title":
                                    sectionTitle = xmlElement.InnerText;
                                    break;
                                case "catalog":
                                    catalog = xmlElement.InnerText;
                                    break;
                                //ID-Ref des Katalogeintrages im TAS
                                case "ident_ref":
                                    identRef = xmlElement.InnerText;
                                    break;
                            }

                        // A section without a catalog attribute counts as catalog BWV. Example:
                        // sections (no catalog, ident_ref A1) and (catalog X, ident_ref B2) give
                        // "BWV:A1;X:B2".
                        if (catalog.Equals(string.Empty))
                        {
                            catalog = "BWV";
                        }

                        if (builder.Length != 0)
                        {
                            builder.Append(';');
                        }

                        builder.Append(catalog + ":" + identRef);

                        // The title map is keyed by ident_ref alone, and it is looked up below
                        // with the CatalogEntry column of the returned rows.
                        if (bTitleFromTable && !sectionTitle.Equals(string.Empty) && !identRef.Equals(string.Empty))
                        {
                            hashTitles[identRef] = sectionTitle;
                        }
                    }
                }

                //Entry aus dem Katalog, aber nur für den Anwender mit themenbasierter Zuweisung
                DataTable catalogItems = SelectItemsFromCatalogEntries(appUser.UserId, theme_id, builder.ToString());
                // Null when the stored procedure reports a non-zero status.
                if (catalogItems != null)
                {
                    foreach (DataRow myDataItem in catalogItems.Rows)
                    {
                        myDrdRow = dttbl.NewRow();

                        myDrdRow["TestName"] = localASITitle;
                        myDrdRow["TestNr"] = iTestNr;
                        myDrdRow["TestDate"] = sTestDate;
                        myDrdRow["TestDateAsNumber"] = sTestDateAsNumber;
                        myDrdRow["TestIdent"] = localIdent;

                        // The title is chosen as follows. If XML titles are off, the catalog's
                        // subTitle is used. Otherwise the section's asi_title recorded for this
                        // CatalogEntry is used, falling back to subTitle when none was recorded.
                        if (!bTitleFromTable)
                        {
                            myDrdRow["EntryTitle"] = myDataItem["subTitle"];
                        }
                        else if (hashTitles.Contains((string)myDataItem["CatalogEntry"]))
                        {
                            myDrdRow["EntryTitle"] = (string)hashTitles[(string)myDataItem["CatalogEntry"]];
                        }
                        else
                        {
                            myDrdRow["EntryTitle"] = myDataItem["subTitle"];
                        }

                        myDrdRow["EntryCatalogID"] = (string)myDataItem["CatalogEntry"];
                        myDrdRow["EntryTheme"] = (string)myDataItem["themeTitle"];
                        myDrdRow["EntryThemeEncoded"] = "";
                        myDrdRow["EntryThemeId"] = myDataItem["theme_id"];
                        myDrdRow["ref_id"] = myDataItem["ref_id"];

                        bItemAdded = true;
                        // Row einfügen
                        dttbl.Rows.InsertAt(myDrdRow, iItemCount);
                        iItemCount++;
                    }
                }

                // An item can only become the latest test if it produced rows and had the newest
                // date seen so far.
                if (bItemAdded)
                {
                    if (iMaxIndex != -1)
                        iLatestTest = iMaxIndex;
                }
                else
                {
                    // Cancels the increment below, so an item without rows leaves no gap. Example:
                    // items walked A (rows), B (none), C (rows) get positions 0, none, 1.
                    iPosition--;
                }

                // TestNr advances for every item, with or without rows, so the TestNr values in
                // the table can skip numbers.
                iTestNr++;
                iPosition++;
            }


            // Rows exist but no contributing item carried the newest date, so position 0 is
            // reported.
            if (iLatestTest == -1 && iItemCount > 0)
                iLatestTest = 0;

            return resultTable;
        }

        /// <summary>
        ///     Holt die Testergebnisliste für ein Thema.
        /// </summary>
        /// <param name="appUser">Der gewünschte Anwender.</param>
        /// <param name="theme_id">Die ID des gewünschten Themas.</param>
        /// <param name="iLatestTest">Die 0-basierte Nummer des neusten Tests in der returnierten DataTable.</param>
        /// <returns>Eine Typisierte DataTable-Liste der Testergebnisse im Datenformat des TAS-Ergebnisformates.</returns>
        public static DataSet SelectForThemaName(AppUser appUser, Guid theme_id, out int iLatestTest)
        {
            // Holds the largest yyyyMMddHHmm value seen so far among the kept tests.
            long currentYoungestTestDate = 0;

            // A null result (missing qti_result_report root or result element) is passed straight
            // through.
            DataSet resultTable = LoadWiederholungsliste(appUser, theme_id, out iLatestTest);
            if (resultTable == null) return null;

            // Holds the TestNr values that already have a WHTests row; Hashtable compares the
            // boxed ints by value.
            Hashtable tests = new Hashtable();
            DataTable WHTests = new DataTable("WHTests");
            WHTests.Columns.Add("Title", Type.GetType("System.String"));
            WHTests.Columns.Add("ID", Type.GetType("System.String"));
            WHTests.Columns.Add("UID", Type.GetType("System.String"));
            WHTests.Columns.Add("ref_id", Type.GetType("System.String"));
            resultTable.Tables.Add(WHTests);

            // Replaces the value from LoadWiederholungsliste: here it becomes the TestNr of a kept
            // test, not a row position.
            iLatestTest = -1;

            int i = 0;
            // The row count is re-read on every pass, because rows are removed inside the loop.
            while (i < resultTable.Tables[0].Rows.Count)
            {
                DataRow rowResult = resultTable.Tables[0].Rows[i];

                // Test nur einfügen wenn die Themen-Id stimmt...
                if (!rowResult["EntryThemeId"].Equals(theme_id))
                {
                    // i is not advanced, because the next row slides into index i after the
                    // removal.
                    resultTable.Tables[0].Rows.RemoveAt(i);
                    continue;
                }

                // The first row of each test creates that test's WHTests entry; later rows of the
                // same test are only kept.
                if (tests[rowResult["TestNr"]] == null)
                {
                    tests.Add(rowResult["TestNr"], "1");
                    DataRow row = WHTests.NewRow();
                    row["Title"] = rowResult["TestName"] + " (" + rowResult["TestDate"] + ")";
                    row["ID"] = rowResult["TestNr"].ToString();
                    // UID joins the test ident with the date digits, so repeated runs of one test
                    // get distinct UIDs.
                    row["UID"] = rowResult["TestIdent"].ToString() + rowResult["TestDateAsNumber"].ToString();
                    row["ref_id"] = rowResult["ref_id"].ToString();
                    WHTests.Rows.Add(row);

                    long currentDateParsedToInt64;
                    try
                    {
                        // An empty or non-numeric TestDateAsNumber becomes 0, and such a test can
                        // never become the latest, since the comparison below is strict.
                        currentDateParsedToInt64 = long.Parse(rowResult["TestDateAsNumber"].ToString());
                    }
                    catch
                    {
                        currentDateParsedToInt64 = 0;
                    }

                    // Compared as 12-digit longs; when dates are equal, the test met first keeps
                    // the result.
                    if (currentDateParsedToInt64 > currentYoungestTestDate)
                    {
                        currentYoungestTestDate = currentDateParsedToInt64;
                        iLatestTest = (int)rowResult["TestNr"];
                    }
                }

                i++;
            }

            return resultTable;
        }

        /// <summary>
        ///     Holt die Items die für die Katalogeinträge zugewiesen sind.
        /// </summary>
        /// <param name="userId">
        ///     Die Id des Users. Falls ein User selektiert wird, werden nur Items berücksichtigt, die für diesen
        ///     User zugewiesen wurden; ist userId = -1, dann werden alle Items die für den selektierten Themen zugewiesen
        ///     sind.
        /// </param>
        /// <param name="theme_id">
        ///     Id des Themas. Ist der theme_id gleich Guid.Empty, dann wird kein Thema selektiert.
        /// </param>
        /// <param name="catalogEntries">Semikolongetrennte Liste</param>
        /// <returns></returns>
        public static DataTable SelectItemsFromCatalogEntries(int userId, Guid theme_id, string catalogEntries)
        {
            // Sends Guid.Empty as the mandator, so no mandator filter is applied.
            return SelectItemsFromCatalogEntries(Guid.Empty, userId, theme_id, catalogEntries);
        }

        /// <summary>
        ///     Holt die Items die für die Katalogeinträge zugewiesen sind.
        /// </summary>
        /// <param name="mandator_id">
        ///     Die Id des Mandators. Falls der Mandator oder User selektiert wird, werden nur Items berücksichtigt, die für diesen
        ///     User oder Mandator zugewiesen wurden.
        /// </param>
        /// <param name="userId">
        ///     Die Id des Users. Falls ein User selektiert wird, werden nur Items berücksichtigt, die für diesen
        ///     User zugewiesen wurden; ist userId = -1, dann werden alle Items die für den selektierten Themen zugewiesen
        ///     sind.
        /// </param>
        /// <param name="theme_id">
        ///     Id des Themas. Ist der theme_id gleich Guid.Empty, dann wird kein Thema selektiert.
        /// </param>
        /// <param name="catalogEntries">Semikolongetrennte Liste</param>
        /// <returns></returns>
        public static DataTable SelectItemsFromCatalogEntries(Guid mandator_id, int userId, Guid theme_id,
            string catalogEntries)
        {
            // Null input returns null without touching the database; an empty string is still sent
            // to the procedure.
            if (catalogEntries == null) return null;

            DbAccess dbAccess = new DbAccess();

            try
            {
                List<SqlParameter> prm = new List<SqlParameter>();
                prm.Add(new SqlParameter("@catalogEntries", catalogEntries));
                // A negative userId sends a typed @intUserCn parameter with no value instead of
                // the ID; per the doc, -1 selects items of all users for the theme.
                prm.Add(userId >= 0
                    ? new SqlParameter("@intUserCn", userId)
                    : new SqlParameter("@intUserCn", SqlDbType.Int));

                // Guid.Empty is handled the same way for the theme, and on the next line for the
                // mandator.
                prm.Add(!theme_id.Equals(Guid.Empty) ? new SqlParameter("@theme_id", theme_id) : new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier));

                prm.Add(!mandator_id.Equals(Guid.Empty) ? new SqlParameter("@mandator_id", mandator_id) : new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier));

                dbAccess = new DbAccess();

                // A status of 0 from GetDataSetRows means success; any other status falls through
                // to return null.
                if (dbAccess.GetDataSetRows(out var dataSetGroups, "sp_GetItemsForCatalogEntries", prm) == 0)
                    return dataSetGroups.Tables[0];
            }
            finally
            {
                // Closes the connection on every path, including when the procedure throws.
                dbAccess?.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Gibt URL für Wiederholungsliste an
        /// </summary>
        /// <param name="sBenutzerID">Benutzer-ID des Testteilnehmers</param>
        /// <param name="mandator">Der Mandant</param>
        /// <param name="host">Der Host</param>
        /// <returns></returns>
        public static string GetWiederholungslisteURL(string sBenutzerID, Mandator mandator, string host)
        {
            // The inner Format joins the base URL and the configured path with a slash. The outer
            // Format puts sBenutzerID into any {0} in the joined string, and any other brace in
            // the configured values makes it throw FormatException.
            return string.Format(string.Format("{0}/{1}", mandator.TestsystemUrlInternal, mandator.TestsystemWiederholungsliste), sBenutzerID);
        }

        public static string GetAusfuehrungURLNew(string sBenutzerID, Mandator mandator, string host)
        {
            // Follows the same two-step Format pattern, but with the host-dependent TestsystemUrl
            // and the execution path.
            return string.Format(string.Format("{0}/{1}", mandator.TestsystemUrl(host), mandator.TestsystemTestausfuehrung),
                sBenutzerID);
        }

        public static string GetAusfuehrungURL(string sBenutzerID, string sThemaID, Mandator mandator, string host)
        {
            // The theme ID is appended unencoded as a further query argument after "&test=".
            return GetAusfuehrungURLNew(sBenutzerID, mandator, host) + "&test=" + sThemaID;
        }

        public static string GetErgebnisURL(string sBenutzerID, Mandator mandator, string host)
        {
            return string.Format(string.Format("{0}/{1}", mandator.TestsystemUrl(host), mandator.TestsystemTestergebnis), sBenutzerID);
        }

        public static string GetErgebnisURLTest(string sBenutzerID, Mandator mandator, string host)
        {
            // The Test variants build from TestTestsystemUrl(host) instead of TestsystemUrl(host);
            // otherwise they match their counterparts.
            return string.Format(string.Format("{0}/{1}", mandator.TestTestsystemUrl(host), mandator.TestsystemTestergebnis), sBenutzerID);
        }

        public static string GetAusfuehrungURLTestNew(string sBenutzerID, Mandator mandator, string host)
        {
            return string.Format(string.Format("{0}/{1}", mandator.TestTestsystemUrl(host), mandator.TestsystemTestausfuehrung),
                sBenutzerID);
        }

        public static string GetAusfuehrungURLTest(string sBenutzerID, string sThemaID, Mandator mandator, string host)
        {
            return GetAusfuehrungURLTestNew(sBenutzerID, mandator, host) + "&test=" + sThemaID;
        }

        public static string GetAdministrationURL(string sBenutzerID, Mandator mandator, string host)
        {
            return string.Format(string.Format("{0}/{1}", mandator.TestsystemUrl(host), mandator.TestsystemAdministration), sBenutzerID);
        }

        public static string GetAdministrationURLTest(string sBenutzerID, Mandator mandator, string host)
        {
            return string.Format(string.Format("{0}/{1}", mandator.TestTestsystemUrl(host), mandator.TestsystemAdministration), sBenutzerID);
        }

        /// <summary>
        /// Liefert die Credentials für die verschiedenen Verbindungen.
        /// </summary>
        /// <returns></returns>
        public static NetworkCredential GetCredentials(Mandator mandator)
        {
            var username = mandator.TestsystemCredentialsUser;
            var password = mandator.TestsystemCredentialsPassword;
            var domain = mandator.TestsystemCredentialsDomain;

            // A non-empty configured user name yields explicit credentials with the mandator's
            // password and domain. Otherwise the default credentials of the security context the
            // process runs under are used.
            if (username != null && !username.Equals(string.Empty))
            {
                return new NetworkCredential(username, password, domain);
            }

            return (NetworkCredential)CredentialCache.DefaultCredentials;
        }

        /// <summary>
        /// Runs the mandator's configured user import program and waits for it to finish. A missing
        /// file is skipped silently. A failure to start or run the program is logged with the file
        /// name and message, and is not rethrown.
        /// </summary>
        public static void ExternalUserImport(Guid mandator_id)
        {
            string filename = BOMandator.GetMandator(mandator_id).TestsystemUserImport;
            if (File.Exists(filename))
            {
                try
                {
                    System.CodeDom.Compiler.Executor.ExecWait(filename,
                        new System.CodeDom.Compiler.TempFileCollection());
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Userimport for testsystem failed: '{0}', {1}", filename, ex.Message));
                }
            }
        }
    }
}
