// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
namespace WELRODOR.Utils.Enumerations
{
    /// <summary>Three-way filter value (numbered like Veldabex's other filter enums: All = 0).</summary>
    public enum YesNo
    {
        All = 0,
        Yes = 1,
        No = 2
    }
}
