-- sp_IsModuleItemBlockedByPrecondition @user_id, @moduleItem_id: 1 if the module item depends on the preconditions of
-- its module and the user has not passed each of the module's other precondition items, else 0; no row (NULL) when
-- there is no such module item.
SELECT CAST(dbo.fn_IsBlockedByPrecondition(@user_id, mi.module_id, mi.item_id) AS bit) AS isBlocked
FROM tblModuleItems mi
WHERE mi.id = @moduleItem_id AND mi.isTempVersion = 0;
