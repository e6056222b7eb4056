/*
 * Declares the SCORM data operations: committing and finishing a session, looking up a session id,
 * finishing all sessions of a user for a theme, and pseudonymisation. Each operation returns a
 * Result wrapper rather than a bare value.
 */
using System;

using Veldabex.Core;
using Veldabex.Core.Enums;

namespace Veldabex.Core.Interfaces.Scorm
{
    public interface IScormDataSource
    {
        Result ScormLmsCommit(StatusChangeReasons createdReason, Guid scormSessionId, DateTime? timestampLocalTime, bool isFinal = false);
        Result ScormLmsFinish(StatusChangeReasons createdReason, Guid scormSessionId, DateTime? timestampLocalTime);
        Result<Guid?> TryFindScormSession(int userId, Guid themeId, string scoRefId);
        Result FinishAllForUserAndTheme(int userId, Guid themeId, StatusChangeReasons finishReason, DateTime? timestampLocalTime = null);
        Result<bool> DoPseudonymiseUserData(Guid themeId);
        Result<string> GetOrCreatePseudonym(int userId);
    }
}
