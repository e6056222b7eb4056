-- fn_GetManagedOrganisationUnits(@user_id, @mandator_id, @all): the ids of the organisation units (not deleted) of the
-- mandator (of every mandator when @mandator_id is NULL) a user may see and manage: all of them when @all is 1, else
-- those he is manager or delegate of (position > 0) and all units below them. Used by the organisation unit trees of
-- users.
WITH RECURSIVE managed(id) AS (
    SELECT ou.id FROM tblOrganisationUnits ou
    WHERE ou.deleted = 0 AND (@mandator_id IS NULL OR ou.mandator_id = @mandator_id)
      AND (@all = 1 OR ou.id IN (SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @user_id AND position > 0))
    UNION SELECT c.id FROM tblOrganisationUnits c JOIN managed m ON c.parent_id = m.id WHERE c.deleted = 0
)
SELECT id FROM managed
