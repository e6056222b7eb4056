-- sp_CheckTrainingAgendaForProtocolTypeValidation @protocolTypeId: whether the agendas of the events (not archived, not yet ended) of the titles with this
-- protocol type have entries without method (hasEmtpyMethod), media (hasEmtpyMedia) or target (hasEmtpyTarget), 1 / 0 each, which the protocol type's
-- required entries would make invalid; one row. Only the entries that hold content count (AgendaType 0 template, 1 manual; not breaks, welcome, farewell)
WITH agendaEntries AS (
    SELECT e.method_codeKey, e.media, e.target
    FROM tblTrainingAgendaDayEntries e JOIN tblTrainingAgendaDays d ON d.id = e.agendaDay_id
    JOIN tblTrainings t ON t.id = d.training_id JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
    WHERE tt.protocolType_id = @protocolTypeId AND t.isArchived = 0 AND ifnull(t.endDate, t.startDate) >= getdate() AND e.type IN (0, 1))
SELECT CAST(EXISTS (SELECT 1 FROM agendaEntries WHERE ifnull(method_codeKey, '') = '') AS int) AS hasEmtpyMethod,
    CAST(EXISTS (SELECT 1 FROM agendaEntries WHERE ifnull(media, '') = '') AS int) AS hasEmtpyMedia,
    CAST(EXISTS (SELECT 1 FROM agendaEntries WHERE ifnull(target, '') = '') AS int) AS hasEmtpyTarget;
