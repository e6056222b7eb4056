/*
 * Platform type carrying the Unknown id, not embedded and named Unknown; ValidatePlatformType
 * rejects this id.
 */
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video
{
    [System.Serializable]
    public class UnknownVideoPlatformTypeInfo : VideoPlatformTypeInfo
    {
        public UnknownVideoPlatformTypeInfo()
            : base(VideoPlatformType.Unknown, false, "Unknown")
        {
        }
    }
}
