-- sp_GetQualificationTargetGroups @id: the target groups of the qualification (its committed set)
SELECT t.id, t.title
FROM tblQualificationsTargetGroups qt
JOIN tblTargetGroups t ON t.id = qt.targetGroup_id
WHERE qt.qualification_id = @id
ORDER BY t.title;
