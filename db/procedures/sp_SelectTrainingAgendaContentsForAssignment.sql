-- sp_SelectTrainingAgendaContentsForAssignment @mandatorId, @titleFilter: the agenda contents (current object rows, not deleted) of a mandator (NULL: of
-- all) whose title matches @titleFilter (a LIKE pattern; NULL: all), with isScorable, by title
SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.description, o.created, o.modified, c.isScorable
FROM tblTrainingAgendaContents c JOIN tblObjects o ON o.id = c.id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
WHERE o.deleted IS NULL AND (@mandatorId IS NULL OR o.mandator_id = @mandatorId) AND (@titleFilter IS NULL OR o.title LIKE @titleFilter)
ORDER BY o.title;
