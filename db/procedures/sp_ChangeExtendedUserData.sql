-- sp_ChangeExtendedUserData @intUserCn, @firstTalnoniaSeminarId, @currentTalnoniaSeminarId: sets the user's first and
-- current Talnonia seminar.
UPDATE tableUsers SET firstTalnoniaSeminarId = @firstTalnoniaSeminarId, currentTalnoniaSeminarId = @currentTalnoniaSeminarId
WHERE intUserCn = @intUserCn;
