using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Deletion.Interfaces
{
    /// <summary>
    /// An action on the entries of a data store (delete, move to another owner, ...),
    /// expressed as a command of the store (for the database: a SQL statement).
    /// </summary>
    /// <typeparam name="T">type of the command</typeparam>
    [ComVisible(true)]
    public interface IEntryAction<T>
    {
        /// <summary>
        /// The command that executes the action.
        /// </summary>
        T GetCommand();
    }
}
