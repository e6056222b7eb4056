/*
 * Four rounded corner positions with explicit values 0 to 3.
 */
namespace Veldabex.Core.Enums
{
    public enum CornerType
    {
        LowerRightRoundedCorner = 0,

        LowerLeftRoundedCorner = 1,

        UpperRightRoundedCorner = 2,

        UpperLeftRoundedCorner = 3
    }
}
