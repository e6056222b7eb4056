-- sp_RemoveRecertificationExcludedTargetGroups @item_id, @targetGroupIds (typeIntList): takes these target groups off
-- the item's recertification exclusions.
DELETE FROM tblRecertificationExcludedTargetGroups
WHERE item_id = @item_id AND isTempVersion = 0 AND targetGroup_id IN (SELECT id FROM @targetGroupIds);

SELECT 0 AS [@RETURN_VALUE];
