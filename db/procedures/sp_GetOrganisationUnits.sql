-- sp_GetOrganisationUnits @mandator_id, @user_id, @title, @codeKey, @costCentre, @location: the organisation units of the
-- mandator that are not deleted, filtered by title, code key, cost centre and town of their address (parts of them), with
-- whether they have children; @user_id -1: all, else only those the user is manager or delegate of and those below them.
WITH RECURSIVE visible(id) AS (
    SELECT id FROM tblOrganisationUnits
    WHERE mandator_id = @mandator_id
      AND (ifnull(@user_id, -1) = -1 OR id IN (SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @user_id AND position > 0))
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN visible v ON ou.parent_id = v.id
)
SELECT ou.id, ou.parent_id, ou.title, ou.description, ou.codekey, ou.costcentre, ou.email, ou.nodeType, ou.address_id,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.deleted = 0) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM tblOrganisationUnits ou
LEFT JOIN tblAddresses a ON a.id = ou.address_id
WHERE ou.mandator_id = @mandator_id AND ou.deleted = 0 AND ou.id IN (SELECT id FROM visible)
  AND (@title IS NULL OR ou.title LIKE '%' || @title || '%')
  AND (@codeKey IS NULL OR ou.codekey LIKE '%' || @codeKey || '%')
  AND (@costCentre IS NULL OR ou.costcentre LIKE '%' || @costCentre || '%')
  AND (@location IS NULL OR a.town LIKE '%' || @location || '%')
ORDER BY ou.title;
