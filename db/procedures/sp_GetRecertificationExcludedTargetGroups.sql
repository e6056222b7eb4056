-- sp_GetRecertificationExcludedTargetGroups @item_id, @version: the target groups (targetGroup_id) left out of the
-- item's recertification (the current ones; with @version those of that version).
SELECT r.targetGroup_id
FROM tblRecertificationExcludedTargetGroups r
WHERE r.item_id = @item_id AND r.isTempVersion = 0
  AND (@version IS NULL OR r.version <= @version);
