-- sp_ApplyRecertificationExcludedTargetGroups @item_id, @targetGroupIds (typeIntList): the item's recertification
-- leaves out exactly these target groups.
DELETE FROM tblRecertificationExcludedTargetGroups WHERE item_id = @item_id AND isTempVersion = 0;
INSERT INTO tblRecertificationExcludedTargetGroups (item_id, targetGroup_id, version, isTempVersion)
SELECT DISTINCT @item_id, t.id,
       ifnull((SELECT MAX(version) FROM tblItems WHERE id = @item_id AND isTempVersion = 0), 1), 0
FROM @targetGroupIds t WHERE t.id IS NOT NULL;

SELECT 0 AS [@RETURN_VALUE];
