using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    /// <summary>
    /// A learner desktop page that builds the links between its rooms and subrooms.
    /// </summary>
    [ComVisible(true)]
    public interface ILearnerDesktopNavigationProvider
    {
        /// <summary>
        /// Link to the content of a subroom of the current room.
        /// </summary>
        /// <param name="subRoomName">Codekey of the subroom</param>
        /// <param name="urlParams">Query parameters of the link</param>
        /// <param name="forward">Whether the link carries the forward flag</param>
        string ForwardLinkContentOnly(string subRoomName, Dictionary<string, object> urlParams, bool forward);

        /// <summary>
        /// Link to the content of a subroom of the given room.
        /// </summary>
        /// <param name="roomName">Codekey of the room</param>
        /// <param name="subRoomName">Codekey of the subroom</param>
        /// <param name="urlParams">Query parameters of the link</param>
        /// <param name="forward">Whether the link carries the forward flag</param>
        string ForwardLinkContentOnly(string roomName, string subRoomName, Dictionary<string, object> urlParams, bool forward);

        /// <summary>
        /// The subroom of the current room with the given codekey; null when there is none.
        /// </summary>
        SubRoom FindSubRoom(string subRoomName);
    }
}
