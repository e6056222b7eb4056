-- sp_CreateProtocolType @Id, @displayCompetencies, @methodEntryRequired, @mediaEntryRequired, @manualAgendaPointScorable, @mandatoryMainFocus, @pattern, @agendaRequired, @userId, @mainVersion OUTPUT: the protocol settings of a protocol type whose object row was saved; mainVersion: the object's current version
INSERT INTO tblProtocolTypes (id, displayCompetencies, methodEntryRequired, mediaEntryRequired, manualAgendaPointScorable, mandatoryMainFocus,
    pattern, agendaRequired, changed, changedBy_user_id)
VALUES (@Id, ifnull(@displayCompetencies, 0), ifnull(@methodEntryRequired, 0), ifnull(@mediaEntryRequired, 0), ifnull(@manualAgendaPointScorable, 0),
    ifnull(@mandatoryMainFocus, 0), @pattern, ifnull(@agendaRequired, 0), getdate(), @userId);
SELECT ifnull((SELECT MAX(version) FROM tblObjects WHERE id = @Id), 1) AS [@mainVersion];
