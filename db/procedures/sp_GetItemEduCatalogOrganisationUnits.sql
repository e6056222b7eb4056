-- sp_GetItemEduCatalogOrganisationUnits @item_id: the organisation units the item is available to in the education catalog.
SELECT organisationUnit_id
FROM tblItemEduCatalogOrganisationUnits
WHERE item_id = @item_id;
