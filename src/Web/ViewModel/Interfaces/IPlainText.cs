namespace Veldabex.Web.ViewModel.Interfaces
{
    /// <summary>
    /// A list entry that gives the plain text of its properties (for exports and sorting).
    /// </summary>
    public interface IPlainText
    {
        string Text(string propertyName);
    }
}
