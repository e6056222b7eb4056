-- sp_GetAllUserGroupboxMailAddresses @mandator_id, @user_id: the group mailbox addresses of the user's organisation units of the mandator: each unit's own, else the nearest parent unit's
WITH RECURSIVE units (unit_id, ancestor_id, depth) AS (
    SELECT o.id, o.id, 0 FROM tblUsersOrganisationUnits uo
    JOIN tblOrganisationUnits o ON o.id = uo.organisationunit_id AND o.mandator_id = @mandator_id AND o.deleted = 0
    WHERE uo.user_id = @user_id
    UNION
    SELECT u.unit_id, p.parent_id, u.depth + 1 FROM units u JOIN tblOrganisationUnits p ON p.id = u.ancestor_id
    WHERE p.parent_id IS NOT NULL AND ifnull(p.groupMailbox, '') = '' AND u.depth < 100
)
SELECT DISTINCT o.groupMailbox FROM units u JOIN tblOrganisationUnits o ON o.id = u.ancestor_id
WHERE ifnull(o.groupMailbox, '') <> ''
ORDER BY o.groupMailbox;
