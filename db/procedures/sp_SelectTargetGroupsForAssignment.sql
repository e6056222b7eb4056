-- sp_SelectTargetGroupsForAssignment @user_id, @mandator_id, @isAuthorizedForAllTargetGroups,
-- @isAuthorizedForAllOUTargetGroups, @skipUserOUassignment, @intList (typeIntList): the target groups of the mandator
-- the user may assign (fn_GetVisibleTargetGroups; with @skipUserOUassignment 1 not through the rights of his
-- organisation units), and those of @intList; IsAssigned: in @intList (the target groups assigned so far); IsReadOnly:
-- one of @intList the user may not assign.
SELECT tg.id AS Id, tg.title AS Title,
    CAST(CASE WHEN tg.id IN (SELECT id FROM @intList) THEN 1 ELSE 0 END AS bit) AS IsAssigned,
    CAST(CASE WHEN v.id IS NULL THEN 1 ELSE 0 END AS bit) AS IsReadOnly
FROM tblTargetGroups tg
LEFT JOIN (SELECT id FROM dbo.fn_GetVisibleTargetGroups(@user_id, @isAuthorizedForAllTargetGroups,
    CASE WHEN @skipUserOUassignment = 1 THEN 0 ELSE @isAuthorizedForAllOUTargetGroups END)) v ON v.id = tg.id
WHERE tg.mandator_id = @mandator_id AND (v.id IS NOT NULL OR tg.id IN (SELECT id FROM @intList))
ORDER BY tg.title;

SELECT 0 AS [@RETURN_VALUE];
