using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.Interfaces
{
    /// <summary>
    /// A list entry of an item: its title and its item type.
    /// </summary>
    public interface ITypeTitle
    {
        string Title { get; }

        ItemType Type { get; }
    }
}
