-- sp_GetTargetGroupQualifications @targetGroupId, @mandatorId: the qualifications (id, title, ...) of the mandator that
-- the target group is assigned to: the mandator's qualifications holding that target group (sp_GetQualifications).
EXEC sp_GetQualifications @mandatorId, NULL, @targetGroupId;

SELECT 0 AS [@RETURN_VALUE];
