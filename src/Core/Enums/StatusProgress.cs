namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Progress status of a user in an item (column status of tblStatusUserItem/tblStatusUserItemHistory).
    /// </summary>
    public enum StatusProgress
    {
        NotAttempted = 0,

        Right = 2,

        Wrong = 3
    }
}
