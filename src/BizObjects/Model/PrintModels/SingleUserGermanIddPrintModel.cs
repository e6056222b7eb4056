/*
 * Serializable print data for one user: contact fields as preformatted strings plus a list of
 * education time rows, each held in the nested EducationTimeItem.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.PrintModels
{
    [Serializable]
    public class SingleUserGermanIddPrintModel
    {
        [Serializable]
        public class EducationTimeItem
        {
            public String ItemTitle { get; set; }
            public String Date { get; set; }
            public String EducationTime { get; set; }
            public String EducationProvider { get; set; }
        }

        public String TemplateTitle { get; set; }
        public String UserName { get; set; }
        public String StreetAndNumber { get; set; }
        public String ZipCode { get; set; }
        public String Town { get; set; }
        public String Phone { get; set; }
        public String Fax { get; set; }
        public String Email { get; set; }
        /// <summary>
        /// Created empty in the constructor; the private setter means rows are added in place and
        /// the list is never null after construction.
        /// </summary>
        public List<EducationTimeItem> EducationTimes { get; private set; }

        public SingleUserGermanIddPrintModel()
        {
            EducationTimes = new List<EducationTimeItem>();
        }
    }
}
