/*
 * Combines an accessibility flag computed by the caller with a link type check. When the flag is
 * false the result is false and the type checker is never called.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker.AccessibilityCheckers
{
    [ComVisible(true)]
    public class StandardLinkAccessChecker : ILinkAccessChecker
    {
        private readonly bool _isAccessible;
        private readonly ILinkTypeChecker _linkCheker;

        public StandardLinkAccessChecker(bool isAccessible, ILinkTypeChecker linkCheker)
        {
            _isAccessible = isAccessible;
            _linkCheker = linkCheker;
        }

        public bool IsLinkAccessible()
        {
            return _isAccessible && _linkCheker.IsLinkTypeValid();
        }
    }
}
