-- sp_GetTrainingAgendaContentById @id, @mainVersion, @isDeleted: an agenda content: its object row (of version mainVersion, else the current one) with isScorable
SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.description, o.deleted, o.deletedBy_user_id, c.isScorable
FROM tblTrainingAgendaContents c JOIN tblObjects o ON o.id = c.id
WHERE c.id = @id
    AND o.version = ifnull(@mainVersion, (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = c.id))
    AND (ifnull(@isDeleted, 0) = 1 OR o.deleted IS NULL);
