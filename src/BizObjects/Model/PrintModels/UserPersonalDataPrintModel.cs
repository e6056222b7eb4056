/*
 * Serializable print data for a user's personal details, with business and private contacts held
 * in the nested ContactData type.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.PrintModels
{
    [Serializable]
    public class UserPersonalDataPrintModel
    {
        [Serializable]
        public class ContactData
        {
            public String StreetAndNumber { get; set; }
            public String Country { get; set; }
            public String ZipCode { get; set; }
            public String Town { get; set; }
            public String Phone { get; set; }
            public String Mobile { get; set; }
            public String Email { get; set; }
        }

        public String PrintDate { get; set; }
        public String Description { get; set; }
        public String LastName { get; set; }
        public String FirstName { get; set; }
        public String Gender { get; set; }
        public String EmployeeID { get; set; }
        public String RegisterNumber { get; set; }
        public String Birthday { get; set; }
        public List<ContactData> BussinessContacts { get; private set; }
        public List<ContactData> PrivateContacts { get; private set; }

        public UserPersonalDataPrintModel()
        {
            // Each list starts with one blank ContactData, so its count is 1 and index 0 can be
            // filled directly without calling Add.
            BussinessContacts = new List<ContactData>()
            {
                new ContactData()
            };
            PrivateContacts = new List<ContactData>()
            {
                new ContactData()
            };
        }
    }
}
