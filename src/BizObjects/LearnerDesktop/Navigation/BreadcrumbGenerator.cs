/*
 * Builds the breadcrumb trail for a learner-desktop item. A stored procedure reports where the
 * item was found for the user and language, and the assignment mode in that row chooses one of
 * three trail builders. Each builder starts from a top-level menu room. It adds crumbs only for
 * subrooms that exist in the menu configuration and for IDs the row supplies. App-relative room
 * URLs and generated item links become absolute addresses based on the request URI and application
 * path. The database connection is closed before any crumbs are built, and an empty trail is
 * reported as a failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.Linker;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.UI.ViewModel.Tabs;
using Veldabex.Web.ViewModel.DTO;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    /// <summary>
    /// Holds the user, language, item and request context given at construction; none of it changes
    /// afterwards, so each call to GetBreadcrumbs queries the database again.
    /// </summary>
    [ComVisible(true)]
    public class BreadcrumbGenerator
    {
        private readonly int _userId;
        private readonly int _languageId;
        private readonly Guid _itemId;
        private readonly ItemType _itemType;
        /// <summary>
        /// The request URI and application path are used both to make room URLs absolute in
        /// MapAppRelativePath and to pass on to the link generator for item crumbs.
        /// </summary>
        private readonly Uri _requestUri;
        private readonly string _applicationPath;

        public BreadcrumbGenerator(int userId, int languageId, Guid itemId, ItemType itemType, Uri requestUri, string applicationPath)
        {
            _userId = userId;
            _languageId = languageId;
            _itemId = itemId;
            _itemType = itemType;
            _requestUri = requestUri;
            _applicationPath = applicationPath;
        }

        /// <summary>
        /// Returns Ok with at least one element. Returns Fail when the stored procedure yields no
        /// row, when the assignment mode is not one of the handled cases, or when the chosen
        /// builder produced nothing because its menu room is missing.
        /// </summary>
        public Result<List<BreadcrumbElement>> GetBreadcrumbs()
        {
            FoundInInfo info;
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // Dapper maps result columns onto FoundInInfo by name; QuerySingleOrDefault
                // returns null for no row and throws if more than one row comes back. The item
                // type is passed as its integer value.
                info = connection.QuerySingleOrDefault<FoundInInfo>("sp_GetItemFoundInDetails", new { UserId = _userId, LanguageId = _languageId, ItemId = _itemId, ItemType = (int)_itemType }, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
            }

            // No row means the item could not be located for this user, so no trail is attempted.
            if (info == null)
            {
                return Result.Fail<List<BreadcrumbElement>>("Failed to find 'found in' details for user '{0}' and item '{1}'", _userId, _itemId);
            }

            var appUser = AppUser.Get(_userId, false);

            var elements = new List<BreadcrumbElement>();
            // A chain assignment leads through the Curriculum assigned-courses tab, both direct
            // modes through the Curriculum booked-courses tab, and no assignment at all through
            // the EduOffers catalog. Any other mode leaves the list empty, which ends in the
            // failure below.
            switch (info.AssignedType)
            {
                case UserItemAssignmentMode.EduOfferTargetGroupChain:
                    elements = GetChainBreadcrumb(appUser, info);
                    break;
                case UserItemAssignmentMode.DirectAssignedItem:
                case UserItemAssignmentMode.DirectAssignedChildItem:
                    elements = GetDirectBreadcrumb(appUser, info);
                    break;
                case null:
                    elements = GetCatalogBreadcrumb(appUser, info);
                    break;
            }
            if(elements.Any())
                return Result.Ok(elements);

            return Result.Fail<List<BreadcrumbElement>>("Failed to retrieve breadcrumbs");
        }

        /// <summary>
        /// Trail for items reached through a target-group chain: the Curriculum room, its
        /// assigned-courses tab, then the education offer and the module. The offer and module
        /// crumbs appear only when their subrooms are configured and the row has their IDs. Returns
        /// an empty list when no Curriculum menu entry or room exists.
        /// </summary>
        private List<BreadcrumbElement> GetChainBreadcrumb(AppUser appUser, FoundInInfo info)
        {
            var elements = new List<BreadcrumbElement>();

            // show room 'Curriculum'
            var menu = appUser.Mandator.MenuManager.GetMenuEntryByRoomCodeKey("Curriculum");
            if (menu == null || menu.Room == null)
            {
                return elements;
            }

            elements.Add(new BreadcrumbElement
            {
                Title = menu.Room.GetTitleForMenu(appUser),
                Href = MapAppRelativePath(menu.Room.GetUrl("", appUser))
            });

            // show tab info tab caption
            elements.Add(new BreadcrumbElement
            {
                Title = appUser.ResourceString("LearnerDesktop.Curriculum.Tabs.Caption.AssignedEduOffers"),
                Href = LinkBuilder.AddQueryParam(MapAppRelativePath(menu.Room.GetUrl("", appUser)), "tabname", ItemInfoTab.CurriculumTabNames.AssignedCourses, true)
            });

            // The offer crumb needs both the EduOfferInfo subroom in the configuration and an
            // offer ID from the row; if either is missing, the trail goes straight on to the
            // module check.
            if (menu.Room.GetSubRoom("EduOfferInfo") != null)
            {
                if (info.EduOfferId.HasValue)
                {
                    elements.Add(new BreadcrumbElement
                    {
                        Title = info.EduOfferTitle,
                        LinkType = ItemType.EduOffer.ToString(),
                        Href = GenerateLink(appUser, info.EduOfferId.Value, LinkedObjectType.EduOffer)
                    });

                    // When the requested item is itself an education offer, the trail ends at the
                    // offer crumb and no module crumb is added.
                    if (_itemType == ItemType.EduOffer)
                        return elements;
                }
            }

            if (menu.Room.GetSubRoom("ModuleInfo") != null)
            {
                if (info.ModuleId.HasValue)
                {
                    elements.Add(new BreadcrumbElement
                    {
                        Title = info.ModuleTitle,
                        LinkType = ItemType.Module.ToString(),
                        Href = GenerateLink(appUser, info.ModuleId.Value, LinkedObjectType.Module)
                    });
                }
            }

            return elements;
        }

        /// <summary>
        /// Same steps as GetChainBreadcrumb, except that the tab crumb shows the direct-assignments
        /// caption and links to the booked-courses tab. The offer and module rules and the early
        /// return for offer items are identical.
        /// </summary>
        private List<BreadcrumbElement> GetDirectBreadcrumb(AppUser appUser, FoundInInfo info)
        {
            var elements = new List<BreadcrumbElement>();

            // show room 'Curriculum'
            var menu = appUser.Mandator.MenuManager.GetMenuEntryByRoomCodeKey("Curriculum");
            if (menu == null || menu.Room == null)
            {
                return elements;
            }

            elements.Add(new BreadcrumbElement
            {
                Title = menu.Room.GetTitleForMenu(appUser),
                Href = MapAppRelativePath(menu.Room.GetUrl("", appUser))
            });

            // show tab info tab caption
            elements.Add(new BreadcrumbElement
            {
                Title = appUser.ResourceString("LearnerDesktop.Curriculum.Tabs.Caption.DirectAssignments"),
                Href = LinkBuilder.AddQueryParam(MapAppRelativePath(menu.Room.GetUrl("", appUser)), "tabname", ItemInfoTab.CurriculumTabNames.BookedCourses, true)
            });

            if (menu.Room.GetSubRoom("EduOfferInfo") != null)
            {
                if (info.EduOfferId.HasValue)
                {
                    elements.Add(new BreadcrumbElement
                    {
                        Title = info.EduOfferTitle,
                        LinkType = ItemType.EduOffer.ToString(),
                        Href = GenerateLink(appUser, info.EduOfferId.Value, LinkedObjectType.EduOffer)
                    });

                    if (_itemType == ItemType.EduOffer)
                        return elements;
                }
            }

            if (menu.Room.GetSubRoom("ModuleInfo") != null)
            {
                if (info.ModuleId.HasValue)
                {
                    elements.Add(new BreadcrumbElement
                    {
                        Title = info.ModuleTitle,
                        LinkType = ItemType.Module.ToString(),
                        Href = GenerateLink(appUser, info.ModuleId.Value, LinkedObjectType.Module)
                    });
                }
            }

            return elements;
        }

        /// <summary>
        /// Trail for items with no assignment: the EduOffers room, then a topic-area crumb when the
        /// TopicAreaInfo subroom exists and the row carries a topic area ID. There is no tab crumb
        /// and no offer or module crumb here.
        /// </summary>
        private List<BreadcrumbElement> GetCatalogBreadcrumb(AppUser appUser, FoundInInfo info)
        {
            var elements = new List<BreadcrumbElement>();

            // show room 'EduOffers'
            var menu = appUser.Mandator.MenuManager.GetMenuEntryByRoomCodeKey("EduOffers");
            if (menu == null || menu.Room == null)
            {
                return elements;
            }

            elements.Add(new BreadcrumbElement
            {
                Title = menu.Room.GetTitleForMenu(appUser),
                Href = MapAppRelativePath(menu.Room.GetUrl("", appUser))
            });

            if (menu.Room.GetSubRoom("TopicAreaInfo") != null)
            {
                if (info.TopicAreaId.HasValue)
                {
                    elements.Add(new BreadcrumbElement
                    {
                        Title = info.TopicAreaTitle,
                        LinkType = "TopicArea",
                        Href = GenerateLink(appUser, info.TopicAreaId.Value, LinkedObjectType.TopicArea)
                    });
                }
            }

            return elements;
        }

        #region HELPER METHODS
        private string MapAppRelativePath(string appRelativePath)
        {
            if (!appRelativePath.StartsWith("~"))
                return appRelativePath;
            var webappRelativePath = appRelativePath.Replace("~", _applicationPath).TrimStart('/');
            return _requestUri.Scheme + "://" + _requestUri.Host + "/" + webappRelativePath;
        }

        /// <summary>
        /// Asks the linker factory for a generator set up as a direct info link to the given object
        /// ID and type, within the user's mandator and the current request, and returns the link it
        /// produces.
        /// </summary>
        private string GenerateLink(AppUser appUser, Guid itemId, LinkedObjectType linkedObjectType)
        {
            var builder = LinkerFactory.CreateGenerator(new LinkSpecification(ItemLinkType.Direct, ItemLinkType.Info)
            {
                LinkedObjectId = itemId,
                LinkedObjectType = linkedObjectType
            }, appUser.Mandator, appUser, _requestUri, _applicationPath, false, null);
            return builder.GenerateLink();
        }
        #endregion

        #region INNER CLASS
        /// <summary>
        /// Row shape returned by sp_GetItemFoundInDetails; each ID is nullable because any level of
        /// the trail may be absent for a given item.
        /// </summary>
        private class FoundInInfo
        {
            public Guid? TopicAreaId { get; set; }
            public string TopicAreaTitle { get; set; }
            public Guid? EduOfferId { get; set; }
            public string EduOfferTitle { get; set; }
            public Guid? ModuleId { get; set; }
            public string ModuleTitle { get; set; }
            public int? AssignedTypeId { get; set; }
            public bool IsBlocked { get; set; }

            /// <summary>
            /// Converts the raw integer to the assignment-mode enum through short; a null
            /// AssignedTypeId yields null, which GetBreadcrumbs treats as a catalog item.
            /// </summary>
            public UserItemAssignmentMode? AssignedType => AssignedTypeId.HasValue ? (UserItemAssignmentMode)(short)AssignedTypeId.Value : (UserItemAssignmentMode?)null;
        }
        #endregion
    }

    
}
