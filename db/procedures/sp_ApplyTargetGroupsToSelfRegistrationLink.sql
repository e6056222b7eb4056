-- sp_ApplyTargetGroupsToSelfRegistrationLink @selfRegistrationLink_id, @targetGroupDelete_id_list, @targetGroup_id_list:
-- removes the target groups of the first comma-separated id list from the link and adds those of the second.
DELETE FROM tblSelfRegistrationLinksTargetGroups
WHERE selfRegistrationLink_id = @selfRegistrationLink_id
  AND ',' || replace(ifnull(@targetGroupDelete_id_list, ''), ' ', '') || ',' LIKE '%,' || targetGroup_id || ',%';

INSERT INTO tblSelfRegistrationLinksTargetGroups (selfRegistrationLink_id, targetGroup_id)
SELECT lower(@selfRegistrationLink_id), tg.id
FROM tblTargetGroups tg
WHERE ',' || replace(ifnull(@targetGroup_id_list, ''), ' ', '') || ',' LIKE '%,' || tg.id || ',%'
  AND NOT EXISTS (SELECT 1 FROM tblSelfRegistrationLinksTargetGroups x WHERE x.selfRegistrationLink_id = @selfRegistrationLink_id AND x.targetGroup_id = tg.id);

SELECT 0 AS [@RETURN_VALUE];
