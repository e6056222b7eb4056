-- fn_IsExistingAnyOfTargetGroupAssignmentRules(@ruleIds): 1 when any of the rules (typeGuidList) exists, else 0.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTargetGroupAssignmentRules r WHERE r.id IN (SELECT id FROM @ruleIds)) THEN 1 ELSE 0 END
