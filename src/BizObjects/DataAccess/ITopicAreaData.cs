/*
 * Declares topic area access: reading one without localization, resources by optional id, and
 * contact info for an optional topic area. It also declares creating one (returning its Guid,
 * single-mandator by default), updating one for a user, and checking whether a tag is unique for a
 * topic area.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface ITopicAreaData
    {
        Result<TopicArea> GetTopicAreaNonLocalized(Guid topicAreaId);

        Result<List<Resource>> GetResources(Guid? resourceId);

        Result<BOContacts.Contact> GetContactInfo(Guid? topicAreaId);

        Result<Guid> New(TopicAreaModel model, int creatingUserId, bool isMultiMandator = false);

        Result<TopicArea> Update(TopicAreaModel model, int updatingUserId);

        Result<bool> IsTagUnique(Guid topicAreaId, string tag);
    }
}
