-- sp_GetOrganisationUnitsLocations @mandator_id: the towns of the addresses of the mandator's organisation units (not
-- deleted), each once, in order.
SELECT DISTINCT a.town
FROM tblOrganisationUnits ou
JOIN tblAddresses a ON a.id = ou.address_id
WHERE ou.mandator_id = @mandator_id AND ou.deleted = 0 AND ifnull(a.town, '') <> ''
ORDER BY a.town;
