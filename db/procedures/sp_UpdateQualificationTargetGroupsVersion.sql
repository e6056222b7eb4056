-- sp_UpdateQualificationTargetGroupsVersion @id: the qualification's set of target groups changed (target groups
-- assigned or removed one by one): the set gets the next version. Return 1: the qualification has no target groups.
SELECT ifnull((SELECT MAX(version) FROM tblQualificationsTargetGroups WHERE qualification_id = @id), 0) + 1 AS [@version];
UPDATE tblQualificationsTargetGroups SET version = @version WHERE qualification_id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
