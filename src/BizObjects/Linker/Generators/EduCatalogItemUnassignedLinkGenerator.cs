/*
 * Builds the edu catalog info link for an item the user has not been assigned. The constructor
 * validates the spec, mandator and request URI and rejects an empty item GUID. GenerateLink
 * returns on the first Info or Direct entry among the requested link types. It builds a
 * default.aspx URL in the EduOffers room whose sub-room depends on the linked object type, and
 * adds item type, module and menu parameters as they apply. The parameterless base constructor
 * runs, so the spec's menu and room flags are not kept; the menu comes from the mandator's
 * EduOffers entry instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using System.Web;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Generator class to create a link for the catalog of unassigned items
    /// </summary> 
    [ComVisible(true)]
    public class EduCatalogItemUnassignedLinkGenerator : BaseLinkGenerator
    {
        private readonly IReadOnlyList<ItemLinkType> _linkTypes;
        private readonly Mandator _mandator;
        private readonly Uri _requestUri;
        private readonly string _applicationPath;
        private readonly Guid _itemId;
        private readonly LinkedObjectType _itemType;

        public EduCatalogItemUnassignedLinkGenerator(LinkSpecification linkSpecification, Mandator mandator, Uri requestUri, string applicationPath)
        {
            if (linkSpecification == null)
            {
                throw new ArgumentNullException("linkSpecification");
            }

            if (mandator == null)
            {
                throw new ArgumentNullException("mandator");
            }

            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }

            _itemId = linkSpecification.LinkedObjectId.GetGuid();
            if (_itemId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("linkSpecification", "Expected object ID to be a GUID");
            }

            _linkTypes = linkSpecification.LinkTypes;
            // _itemType drives both the sub-room choice and, through GetItemType, the item type
            // parameter.
            _itemType = linkSpecification.LinkedObjectType;
            _mandator = mandator;
            _requestUri = requestUri;
            _applicationPath = applicationPath;
        }


        public override string GenerateLink()
        {
            foreach (ItemLinkType linkType in _linkTypes)
            {
                switch (linkType)
                {
                    case ItemLinkType.Info:
                    case ItemLinkType.Direct:
                        {
                            string url = "~/default.aspx"
                                .AddQueryParam(UrlParams.Room, "EduOffers")
                                .AddQueryParam(UrlParams.SubRoom, GetSubRoomParam(_itemType))
                                .AddQueryParam(UrlParams.Item, _itemId);

                            // LinkedObjectType values with no ItemType counterpart map to Unknown
                            // and get no item type parameter; otherwise the parameter is written
                            // as the enum's integer value.
                            var itemTypeAsItemType = _itemType.GetItemType();
                            if (itemTypeAsItemType != Veldabex.Core.Enums.ItemType.Unknown)
                            {
                                url = url.AddQueryParam(UrlParams.ItemType, (int)itemTypeAsItemType);
                            }

                            // For modules, the item GUID is also passed as the module parameter
                            // together with ShowItems set to 1.
                            if (itemTypeAsItemType == Veldabex.Core.Enums.ItemType.Module)
                            {
                                url = url
                                    .AddQueryParam(UrlParams.Module, _itemId)
                                    .AddQueryParam(UrlParams.ShowItems, "1");
                            }

                            // The menu id is taken from the mandator's EduOffers menu entry; if
                            // the mandator has none, the link carries no menu parameter.
                            var entry = _mandator.MenuManager.GetMenuEntryByRoomCodeKey("EduOffers");
                            if (entry != null)
                            {
                                url = url.AddQueryParam(UrlParams.Menu, entry.Id);
                            }

                            return InfoLinkHelper.GetLink(_mandator, url, _requestUri, _applicationPath);
                        }
                }
            }
            // Only Info and Direct are handled here, so a list holding only Execute or ExecuteNew,
            // or an empty list, ends in this exception.
            throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
        }

        /// <summary>
        /// Maps the linked object type to the name of its info sub-room. Types not listed, such as
        /// TopicArea or Appointment, yield an empty string.
        /// </summary>
        private string GetSubRoomParam(LinkedObjectType itemType)
        {
            switch (itemType)
            {
                case LinkedObjectType.Test:
                    {
                        return "TestInfo";
                    }
                case LinkedObjectType.Theme:
                    {
                        return "LearningProgramInfo";
                    }
                case LinkedObjectType.Module:
                    {
                        // Module sub-rooms depend on the module's stored view mode: 0 gives the
                        // list view, 1 grouping and 2 learning path. A failed lookup or any other
                        // value falls through to an empty string.
                        var viewMode = BOModules.GetViewMode(_itemId);
                        if (viewMode.Success)
                        {
                            switch (viewMode.Value)
                            {
                                case 0:
                                    return "ModuleInfoList";
                                case 1:
                                    return "ModuleInfoGrouping";
                                case 2:
                                    return "ModuleInfoLearningPath";
                            }
                        }
                        return string.Empty;
                    }
                case LinkedObjectType.EduOffer:
                    {
                        return "EduOfferInfo";
                    }
                case LinkedObjectType.TrainingTitle:
                    {
                        return "TrainingTitleInfo";
                    }
                case LinkedObjectType.DataExchange:
                    {
                        return "DataExchangeInfo";
                    }
                case LinkedObjectType.Document:
                    {
                        return "DocumentInfo";
                    }
                case LinkedObjectType.Forum:
                    {
                        return "ForumInfo";
                    }
                case LinkedObjectType.Link:
                    {
                        return "LinkInfo";
                    }
                case LinkedObjectType.Poll:
                    {
                        return "PollInfo";
                    }
                case LinkedObjectType.Training:
                    {
                        return "TrainingInfo";
                    }
                case LinkedObjectType.Video:
                    {
                        return "VideoInfo";
                    }
                default:
                    return string.Empty;
            }
        }
    }
}
