-- sp_GetProtocolTypeById @id, @mainVersion, @isDeleted: a protocol type: its object row (of version mainVersion, else the current one) with its protocol settings
SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.description, o.deleted, o.deletedBy_user_id,
    p.displayCompetencies, p.methodEntryRequired, p.mediaEntryRequired, p.manualAgendaPointScorable, p.mandatoryMainFocus, p.pattern, p.agendaRequired
FROM tblProtocolTypes p JOIN tblObjects o ON o.id = p.id
WHERE p.id = @id
    AND o.version = ifnull(@mainVersion, (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = p.id))
    AND (ifnull(@isDeleted, 0) = 1 OR o.deleted IS NULL);
