/*
 * Turns a stored print template into a filled-in document. RenderTemplate loads the template row
 * for the user's mandator, parses its html column as XML, binds data into the tree in place and
 * then swaps two stylesheet placeholders for URLs. GetPrintTemplate does one stored-procedure
 * lookup and repeats it under the default mandator when the first result table is empty. BindData
 * walks the tree depth first, reading data-bind attributes of the form type:property and fetching
 * values from the current object by reflection, so template property names must match public
 * properties of whatever object is bound at that level.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;
using WELRODOR.Utils;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class BOPrintTemplates
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A template that isn't found leaves the row null, so the html indexer throws; markup that
        /// isn't well-formed XML makes LoadXml throw XmlException.
        /// </summary>
        public static string RenderTemplate(AppUser appUser, string templateCodeName, object dataObject)
        {
            DataRow printTemplateRow = GetPrintTemplate(appUser.MandantId, null, templateCodeName);

            XmlDocument printTemplateDoc = new XmlDocument();
            printTemplateDoc.LoadXml(printTemplateRow["html"].ToString());

            BindData(appUser, printTemplateDoc.FirstChild, dataObject, templateCodeName);

            // Replace hits every occurrence in the serialized output, including text that bound
            // data put there; e.g. with base URL B and CssStyle site.css, MandatorCss becomes
            // B/Stylesheets/site.css.
            return printTemplateDoc.OuterXml.Replace("MandatorCss", appUser.Mandator.BaseVeldabexUrl + "/Stylesheets/" + appUser.Mandator.CssStyle).Replace("PrintTemplateCss", appUser.Mandator.BaseVeldabexUrl + "/Stylesheets/_SysStylesheets/PrintTemplate.css");
        }

        /// <summary>
        /// Yields the row only when the final lookup returns exactly one row; no DataSet, no table,
        /// zero rows or several rows all give null.
        /// </summary>
        private static DataRow GetPrintTemplate(Guid mandatorId, Guid? printTemplate_id, string templateCodeName)
        {
            DbAccess dba = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@mandator_id", mandatorId));
            paramList.Add(new SqlParameter("@printTemplate_id", printTemplate_id));
            paramList.Add(new SqlParameter("@code", templateCodeName));

            try
            {
                string sqlStmt = "sp_GetPrintTemplate";

                DataSet ds = dba.GetDataSetRows(sqlStmt, paramList);

                // The fallback runs only when a table came back with zero rows. Only the mandator
                // value is swapped, so the same id and code are looked up under the default
                // mandator.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 0)
                {
                    paramList[0].Value = BOMandator.MandantId("default");
                    ds = dba.GetDataSetRows(sqlStmt, paramList);
                }

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
                {
                    return ds.Tables[0].Rows[0];
                }
            }
            finally
            {
                dba.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// dataObject is the object the current subtree binds to; only a foreach binding passes a
        /// different object, each collection item, further down.
        /// </summary>
        private static void BindData(AppUser appUser, XmlNode node, object dataObject, String templateCodeName)
        {
            if (node.Attributes != null && node.Attributes["data-bind"] != null)
            {
                string[] databindAttribute = node.Attributes["data-bind"].Value.Split(':');
                string bindType = databindAttribute[0].Trim();
                string bindProperty = string.Empty;

                // Values that don't split into exactly two parts, such as "text" or "text:a:b",
                // are ignored and the node is treated as unbound.
                if (databindAttribute.Length == 2)
                {
                    bindProperty = databindAttribute[1].Trim();

                    switch (bindType)
                    {
                        case "html":
                            {
                                // The stripped value is set as inner markup; if that assignment
                                // throws, the same string is HTML-encoded so it appears as literal
                                // text. A missing property or null value leaves the template
                                // content as it is.
                                if (dataObject.GetType().GetProperty(bindProperty) != null && dataObject.GetType().GetProperty(bindProperty).GetValue(dataObject, null) != null)
                                {
                                    try
                                    {
                                        node.InnerXml = HtmlStringTools.StripHTML(dataObject.GetType().GetProperty(bindProperty).GetValue(dataObject, null).ToString(), HtmlStringTools.EStripType.Tags);
                                    }
                                    catch
                                    {
                                        node.InnerXml = System.Web.HttpUtility.HtmlEncode(HtmlStringTools.StripHTML(dataObject.GetType().GetProperty(bindProperty).GetValue(dataObject, null).ToString(), HtmlStringTools.EStripType.Tags));
                                    }
                                }
                                break;
                            }
                        case "text":
                            {
                                if (dataObject.GetType().GetProperty(bindProperty) != null && dataObject.GetType().GetProperty(bindProperty).GetValue(dataObject, null) != null)
                                {
                                    // InnerText escapes the value, so it is never parsed as
                                    // markup.
                                    node.InnerText = HtmlStringTools.StripHTML(dataObject.GetType().GetProperty(bindProperty).GetValue(dataObject, null).ToString(), HtmlStringTools.EStripType.TagsAndText);
                                }
                                break;
                            }
                        case "resource":
                            {
                                // The key joins the template code name and the property with a
                                // dot, e.g. template Invoice with resource:Title reads
                                // Invoice.Title.
                                node.InnerText = HtmlStringTools.StripHTML(appUser.ResourceString(templateCodeName + "." + bindProperty), HtmlStringTools.EStripType.Tags);
                                break;
                            }
                        case "foreach":
                            {
                                // Cloned before any binding, so later items copy the template's
                                // original children rather than ones already filled with the first
                                // item's data.
                                XmlNode nodeCloned = node.CloneNode(true);
                                XmlNode nodeChildsToAppend = node;

                                int itemCounter = 0;
                                // The property must hold an IEnumerable; an empty collection
                                // leaves the original children unbound. For items A, B, C and one
                                // template row, A binds the original row in place, and B and C
                                // each append a fresh copy from the clone, giving three rows.
                                foreach (object repearedItem in (System.Collections.IEnumerable)dataObject.GetType().GetProperty(bindProperty).GetValue(dataObject, null))
                                {
                                    if (itemCounter > 0)
                                    {
                                        nodeChildsToAppend = nodeCloned;
                                    }

                                    foreach (XmlNode repearedNode in nodeChildsToAppend.ChildNodes)
                                    {
                                        XmlNode repearedNodeToParse;

                                        if (itemCounter > 0)
                                        {
                                            // Copies are appended to node while the loop
                                            // enumerates nodeCloned's children, so the list being
                                            // enumerated doesn't change.
                                            repearedNodeToParse = node.AppendChild(repearedNode.CloneNode(true));
                                        }
                                        else
                                        {
                                            repearedNodeToParse = repearedNode;
                                        }

                                        BindData(appUser, repearedNodeToParse, repearedItem, templateCodeName);
                                    }

                                    itemCounter++;
                                }
                                // Skips the general child walk below, which would bind the
                                // children again against the parent object instead of their item.
                                return;
                            }
                    }
                }
            }

            // Nodes with html, text or resource bindings also reach this walk, so markup inserted
            // by an html binding is itself scanned for data-bind attributes against the same
            // object.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                BindData(appUser, childNode, dataObject, templateCodeName);
            }
        }
    }
}
