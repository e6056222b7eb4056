-- sp_GetUsersOUManagers @user_id, @managersOfHigherOu: the managers (position 1) of the organisation units the user
-- belongs to; with @managersOfHigherOu 1 also those of the units above them (the whole way up to the root). The user
-- himself is left out. Columns: user_id, descUserCn, firstname, lastname, email, organisationunit_id, ouTitle, level
-- (0 the user's own unit, 1 the one above, ...), by level and name.
WITH RECURSIVE units(id, level) AS (
    SELECT organisationunit_id, 0 FROM tblUsersOrganisationUnits WHERE user_id = @user_id
    UNION
    SELECT ou.parent_id, un.level + 1
    FROM units un JOIN tblOrganisationUnits ou ON ou.id = un.id
    WHERE ifnull(@managersOfHigherOu, 0) = 1 AND ou.parent_id IS NOT NULL
)
SELECT DISTINCT m.intUserCn AS user_id, m.descUserCn, m.firstname, m.lastname, c.email, un.id AS organisationunit_id,
    ou.title AS ouTitle, CAST(un.level AS int) AS level
FROM units un
JOIN tblOrganisationUnits ou ON ou.id = un.id
JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = un.id AND mo.position = 1
JOIN tableUsers m ON m.intUserCn = mo.user_id AND m.deleted = 0
LEFT JOIN tblUsersContacts c ON c.user_id = m.intUserCn AND c.contactType_id = 1
WHERE m.intUserCn <> @user_id
ORDER BY un.level, m.lastname, m.firstname;
