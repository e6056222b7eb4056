/*
 * Maps a link specification or link details to the matching generator or access checker by
 * LinkedObjectType. CreateGenerator builds URL generators and CreateLinkAccessor builds access
 * checkers. Before some checkers are built, CheckAndDemoteBlockedItemLinkRequest can lower a
 * requested link type to Info. Both factory methods throw NotImplementedException for types they
 * do not handle.
 */
using Veldabex.BizObjects.Linker.AccessibilityCheckers;
using Veldabex.BizObjects.Linker.Generators;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker
{
    [ComVisible(true)]
    public class LinkerFactory
   {
       /// <summary>
       /// Logger used only for the warning about item types that cannot be resolved.
       /// </summary>
       private static readonly log4net.ILog Log =
           log4net.LogManager.GetLogger(typeof(LinkerFactory));  

        /// <summary>
        /// The unassigned catalog flag is checked before the type switch, so it overrides every
        /// LinkedObjectType and always yields the catalog info generator. appUser is dereferenced
        /// only by the Document, Link, Theme, Appointment, Announcement, News and Library branches;
        /// the other branches ignore it.
        /// </summary>
        public static ILinkGenerator CreateGenerator(LinkSpecification linkSpec, Mandator mandator, IAppUser appUser, Uri requestUri, string applicationPath, bool isEduCatalogItemAndUnassigned = false, Dictionary<string, string> optionalParams = null)
        {
            if (linkSpec == null)
            {
                throw new ArgumentNullException("linkSpec");
            }
            if (isEduCatalogItemAndUnassigned)
            {
                return new EduCatalogItemUnassignedLinkGenerator(linkSpec, mandator, requestUri, applicationPath);
            }

            switch (linkSpec.LinkedObjectType)
            {
                case LinkedObjectType.DataExchange:
                    return new DataExchangeLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                case LinkedObjectType.Document:
                    return new DocumentLinkGenerator(linkSpec, mandator, appUser.UserId, requestUri, applicationPath, appUser.ResourceString);

                case LinkedObjectType.EduOffer:
                    return new EduOfferLinkGenerator(linkSpec, mandator, requestUri, applicationPath);
                    
                case LinkedObjectType.Forum:
                    return new ForumLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                case LinkedObjectType.Link:
                    return new LinkLinkGenerator(linkSpec, mandator, appUser, requestUri, applicationPath);

                case LinkedObjectType.Module:
                    return new ModuleLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                // Tests and polls share one generator class, told apart by the ItemType passed in;
                // only these two branches receive optionalParams.
                case LinkedObjectType.Test:
                    return new TestLinkGenerator(linkSpec, mandator, requestUri, applicationPath, ItemType.Test, optionalParams);

                case LinkedObjectType.Poll:
                    return new TestLinkGenerator(linkSpec, mandator, requestUri, applicationPath, ItemType.Poll, optionalParams);

                case LinkedObjectType.Theme:
                    return new ThemeLinkGenerator(linkSpec, mandator, requestUri, applicationPath, appUser.UserId);

                case LinkedObjectType.TopicArea:
                    return new TopicAreaLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                case LinkedObjectType.Training:
                    return new TrainingEventLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                case LinkedObjectType.TrainingTitle:
                    return new TrainingTitleLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                case LinkedObjectType.Video:
                    return new VideoLinkGenerator(linkSpec, mandator, requestUri, applicationPath);

                case LinkedObjectType.Appointment:
                    return new AppointmentLinkGenerator(linkSpec, mandator, appUser.UserId, requestUri, applicationPath);

                case LinkedObjectType.Announcement:
                    return new AnnouncementLinkGenerator(linkSpec, mandator, appUser.UserId, requestUri, applicationPath);

                case LinkedObjectType.News:
                    return new NewsLinkGenerator(linkSpec, mandator, appUser.UserId, requestUri, applicationPath);

                // The library generator is the only one built here without the application path.
                case LinkedObjectType.Library:
                    return new LibraryLinkGenerator(linkSpec, mandator, appUser.UserId, requestUri);
            }

            throw new NotImplementedException(string.Format("Received CreateGenerator request for unhandled link item type '{0}'", linkSpec.LinkedObjectType));

        }

        /// <summary>
        /// Each object type pairs a checker with a link type checker over the same linkDetails.
        /// Data exchange and topic area use DirectOnlyLinkTypeChecker; tests, themes, polls,
        /// documents and videos use DirectAndInfoLinkTypeChecker; edu offers, trainings, training
        /// titles and modules use InfoOnlyLinkTypeChecker; forums get none. linkDetails is
        /// dereferenced without a null check.
        /// </summary>
        public static ILinkAccessChecker CreateLinkAccessor(LinkDetails linkDetails, IAppUser appUser)
        {
            switch (linkDetails.LinkedObjectType)
            {
                case LinkedObjectType.DataExchange:
                    {
                        return new DataExchangeLinkAccessChecker(linkDetails.LinkedObjectId.GetGuid(),
                            appUser.UserId, new DirectOnlyLinkTypeChecker(linkDetails));
                    }
                case LinkedObjectType.Test:
                case LinkedObjectType.Theme:
                case LinkedObjectType.Poll:
                case LinkedObjectType.Document:
                case LinkedObjectType.Video:
                    {
                        // Demotion runs before the checker is created, so the checker receives a
                        // linkDetails whose link type may already be lowered to Info. The caller's
                        // LinkDetails object is changed in place, and the training, training title
                        // and module branch does the same.
                        CheckAndDemoteBlockedItemLinkRequest(linkDetails.LinkedObjectId.GetGuid(), appUser.UserId, linkDetails);
                        return new StandardLinkAccessChecker(linkDetails.IsAccessible, new DirectAndInfoLinkTypeChecker(linkDetails));
                    }
                case LinkedObjectType.EduOffer:
                    {
                        // When IsEduCatalogItemAndUnassigned is set, the edu offer checker accepts
                        // the link without any blocking or type check.
                        return new EduOfferLinkAccessChecker(linkDetails.LinkedObjectId.GetGuid(), appUser.UserId, new InfoOnlyLinkTypeChecker(linkDetails), linkDetails.IsEduCatalogItemAndUnassigned);
                    }
                case LinkedObjectType.Forum:
                    {
                        return new ForumLinkAccessChecker(linkDetails.LinkedObjectId.GetGuid(), appUser.UserId);
                    }
                case LinkedObjectType.Training:
                case LinkedObjectType.TrainingTitle:
                case LinkedObjectType.Module:
                    {
                        CheckAndDemoteBlockedItemLinkRequest(linkDetails.LinkedObjectId.GetGuid(), appUser.UserId, linkDetails);
                        return new StandardLinkAccessChecker(linkDetails.IsAccessible, new InfoOnlyLinkTypeChecker(linkDetails));
                    }
                case LinkedObjectType.TopicArea:
                    {
                        return new StandardLinkAccessChecker(linkDetails.IsAccessible, new DirectOnlyLinkTypeChecker(linkDetails));
                    }
            }

            throw new NotImplementedException(string.Format("Received GetLinkAccessor request for unhandled link item type '{0}'", linkDetails.LinkedObjectType));
        }

        /// <summary>
        /// Lowers a non-Info link request to Info when the item is blocked for the user. For
        /// example, a Direct request for a blocked test leaves with LinkType Info. Requests already
        /// at Info, or at the enum's default value, return at once without a lookup.
        /// </summary>
        private static void CheckAndDemoteBlockedItemLinkRequest(Guid itemId, int userId, LinkDetails linkDetails)
        {
            if (linkDetails.LinkType == ItemLinkType.Info || linkDetails.LinkType == default(ItemLinkType))
            {
                return;
            }

            ItemType itemType = linkDetails.LinkedObjectType.GetItemType();
            // Types with no ItemType counterpart cannot be checked through BOItems, so they are
            // logged and keep their requested link type.
            if (itemType == ItemType.Unknown)
            {
                Log.Warn($"Tried to get item type of item {itemId} with linkedObjectType {linkDetails.LinkedObjectType} but it was Unknown, skipping demotion.");
                return;
            }

            if (BOItems.IsItemBlocked(itemId, itemType, userId))
            {
                linkDetails.LinkType = ItemLinkType.Info;
            }
        }
    }
}
