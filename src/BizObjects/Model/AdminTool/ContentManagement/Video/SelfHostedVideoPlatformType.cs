/*
 * Platform type for videos that are not embedded; it keeps the base validation and passes custom
 * properties through unchanged.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video
{
    [Serializable]
    public class SelfHostedVideoPlatformType : VideoPlatformTypeInfo
    {
        public SelfHostedVideoPlatformType(VideoPlatformType id, string name)
            : base(id, false, name)
        {
        }
    }
}
