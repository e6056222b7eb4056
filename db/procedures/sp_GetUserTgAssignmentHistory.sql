-- sp_GetUserTgAssignmentHistory @user_id, @mandator_id, @sortField, @sortAscending: the history of the user's target
-- group assignments in the mandator: each assignment he has (isAssigned 1, when and how it was made: addingType, by
-- whom) and each removal the action protocol holds (isAssigned 0, ActEditTargetGroup 27: when, by whom, the removing
-- type); ordered by @sortField (title, assignmentType, executedBy; else the date: changed) ascending or descending.
SELECT h.targetGroup_id, h.title, h.isAssigned, h.assignmentType, h.executedBy, h.changed
FROM (
    SELECT tg.id AS targetGroup_id, tg.title, CAST(1 AS bit) AS isAssigned, CAST(utg.addingType AS int) AS assignmentType,
        CAST((SELECT descUserCn FROM tableUsers WHERE intUserCn = utg.addingExecutedBy) AS nvarchar(255)) AS executedBy,
        utg.added AS changed
    FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
    WHERE utg.UserCn = @user_id AND tg.mandator_id = @mandator_id
    UNION ALL
    SELECT tg.id, tg.title, 0, CAST(substr(l.description, instr(l.description, 'TgAssignmentType ') + 17) AS int),
        (SELECT descUserCn FROM tableUsers WHERE intUserCn = l.user_id), l.created
    FROM tblActionLog l JOIN tblTargetGroups tg ON tg.id = l.logObjectInt_id
    WHERE l.action = 27 AND l.logObjectInt2_id = @user_id AND tg.mandator_id = @mandator_id
      AND l.description LIKE '% removed from target group %') h
ORDER BY
    CASE WHEN ifnull(@sortAscending, 1) = 1 THEN CASE lower(ifnull(@sortField, '')) WHEN 'title' THEN h.title
        WHEN 'assignmenttype' THEN h.assignmentType WHEN 'executedby' THEN h.executedBy ELSE h.changed END END ASC,
    CASE WHEN @sortAscending = 0 THEN CASE lower(ifnull(@sortField, '')) WHEN 'title' THEN h.title
        WHEN 'assignmenttype' THEN h.assignmentType WHEN 'executedby' THEN h.executedBy ELSE h.changed END END DESC,
    h.changed;

SELECT 0 AS [@RETURN_VALUE];
