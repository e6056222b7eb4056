-- sp_CreateRecertificationExcludedTargetGroupsTempVersions @item_id, @excludedTargetGroups (typeIntList), @version
-- (in/out): writes the target groups left out of the item's recertification as a temporary version (sp_CommitVersion
-- puts them in place of the current ones); @version receives the version.
DELETE FROM tblRecertificationExcludedTargetGroups WHERE item_id = @item_id AND isTempVersion = 1;
SELECT ifnull((SELECT MAX(version) FROM tblRecertificationExcludedTargetGroups WHERE item_id = @item_id), 0) + 1 AS [@version];

INSERT INTO tblRecertificationExcludedTargetGroups (item_id, targetGroup_id, version, isTempVersion)
SELECT DISTINCT @item_id, t.id, @version, 1 FROM @excludedTargetGroups t WHERE t.id IS NOT NULL;

SELECT 0 AS [@RETURN_VALUE];
