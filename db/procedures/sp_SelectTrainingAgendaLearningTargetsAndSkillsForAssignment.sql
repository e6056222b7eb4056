-- sp_SelectTrainingAgendaLearningTargetsAndSkillsForAssignment @mandatorId, @titleFilter: the learning targets with the skill each trains (current object
-- rows, not deleted) of a mandator (NULL: of all) whose learning target's or skill's title matches @titleFilter (a LIKE pattern; NULL: all), by title
SELECT lt.id AS learningTarget_id, lt.title AS learningTargetTitle, sk.id AS skill_id, sk.title AS skillTitle, lt.mandator_id
FROM tblTrainingAgendaLearningTargetSkills ls
JOIN tblObjects lt ON lt.id = ls.learningTarget_id AND lt.isTempVersion = 0
    AND lt.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = lt.id AND x.isTempVersion = 0)
JOIN tblObjects sk ON sk.id = ls.skill_id AND sk.isTempVersion = 0
    AND sk.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = sk.id AND x.isTempVersion = 0)
WHERE lt.deleted IS NULL AND sk.deleted IS NULL AND (@mandatorId IS NULL OR lt.mandator_id = @mandatorId)
    AND (@titleFilter IS NULL OR lt.title LIKE @titleFilter OR sk.title LIKE @titleFilter)
ORDER BY lt.title, sk.title;
