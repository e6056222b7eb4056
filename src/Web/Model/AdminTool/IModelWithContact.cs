using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects;
using Veldabex.Core;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// A model that carries contact information (items, topic areas).
    /// </summary>
    [ComVisible(true)]
    public interface IModelWithContact
    {
        Guid? ContactId { get; set; }

        BOContacts.Contact ContactInformation { get; set; }

        Result<BOContacts.Contact> GetContactInfo(Guid? contactId);

        bool SaveContactInfo(Guid mandatorId);
    }
}
