-- sp_SaveProtocolType @Id, @displayCompetencies, @methodEntryRequired, @mediaEntryRequired, @manualAgendaPointScorable, @mandatoryMainFocus, @pattern, @agendaRequired, @userId, @mainVersion OUTPUT: changes the protocol settings of a protocol type; mainVersion: the object's current version
UPDATE tblProtocolTypes SET displayCompetencies = ifnull(@displayCompetencies, 0), methodEntryRequired = ifnull(@methodEntryRequired, 0),
    mediaEntryRequired = ifnull(@mediaEntryRequired, 0), manualAgendaPointScorable = ifnull(@manualAgendaPointScorable, 0),
    mandatoryMainFocus = ifnull(@mandatoryMainFocus, 0), pattern = @pattern, agendaRequired = ifnull(@agendaRequired, 0),
    changed = getdate(), changedBy_user_id = @userId
WHERE id = @Id;
SELECT ifnull((SELECT MAX(version) FROM tblObjects WHERE id = @Id), 1) AS [@mainVersion];
