/*
 * Turns a stored video platform type record into the matching VideoPlatformTypeInfo subclass. It
 * picks 3Q by id first, and otherwise chooses embedded or self-hosted by the record's flag.
 */
using System;
using static Veldabex.BizObjects.BOVideos;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video
{
    public class VideoPlatformTypeFactory
    {
        public static VideoPlatformTypeInfo GetVideoPlatformType(VideoPlatformTypeDTO videoPlatformTypeDTO)
        {
            if (videoPlatformTypeDTO == null)
            {
                throw new ArgumentNullException("videoPlatformTypeDTO");
            }

            // The cast does not check that the number is a defined VideoPlatformType member, so
            // unknown numbers pass through as they are.
            var id = (VideoPlatformType) videoPlatformTypeDTO.ID;

            // Handle special video platform types
            if (id == VideoPlatformType.ThreeQ)
            {
                // 3Q is matched by id before the embedded flag is looked at, and it keeps whatever
                // flag the record holds.
                return new ThreeQPlatformTypeInfo(id, videoPlatformTypeDTO.IsEmbeddedSource, videoPlatformTypeDTO.Name);
            }

            // Handle generic platform types
            if (videoPlatformTypeDTO.IsEmbeddedSource)
            {
                return new EmbeddedVideoPlatformType((VideoPlatformType)videoPlatformTypeDTO.ID, videoPlatformTypeDTO.Name);
            }
            else
            {
                return new SelfHostedVideoPlatformType((VideoPlatformType)videoPlatformTypeDTO.ID, videoPlatformTypeDTO.Name);
            }
        }
    }
}
