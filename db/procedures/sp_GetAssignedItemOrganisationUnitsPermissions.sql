-- sp_GetAssignedItemOrganisationUnitsPermissions @itemId, @version, @mandatorId: the organisation units with their
-- right (organisationUnit_id, permission) on the item; return status 1 if the item has no such version.
SELECT p.organisationUnit_id, p.permission
FROM tblItemsOUPermissions p
WHERE p.item_id = @itemId AND p.isTempVersion = 0
  AND (@mandatorId IS NULL OR EXISTS (SELECT 1 FROM tblItems i WHERE i.id = p.item_id AND i.mandator_id = @mandatorId));

SELECT CASE WHEN @version IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblItems WHERE id = @itemId AND version = @version)
            THEN 1 ELSE 0 END AS [@RETURN_VALUE];
