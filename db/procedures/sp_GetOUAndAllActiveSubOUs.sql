-- sp_GetOUAndAllActiveSubOUs @mandator_id, @user_id, @codeKey, @includeStartNode: the mandator's organisation unit with
-- the code key and all units below it that are not deleted (the start unit itself unless @includeStartNode is 0), the
-- ones the user may see (fn_GetManagedOrganisationUnits: all of them when his role has FcnIsAuthorizedForAllOrgUnits
-- (258)); isManuallyUpdated 1: the unit was changed by hand (an edit of it, ActEditOrganisationUnit 22, logged after
-- the mandator's latest import of organisation units, ActImportOrganisationUnit 42, by another user than the one who
-- ran it, or any edit when none ran).
WITH RECURSIVE below(id, depth) AS (
    SELECT id, 0 FROM tblOrganisationUnits WHERE mandator_id = @mandator_id AND codekey = @codeKey AND deleted = 0
    UNION SELECT c.id, b.depth + 1 FROM tblOrganisationUnits c JOIN below b ON c.parent_id = b.id WHERE c.deleted = 0 AND b.depth < 100
), lastImport(created, user_id) AS (
    SELECT created, user_id FROM tblActionLog WHERE mandator_id = @mandator_id AND action = 42 ORDER BY created DESC LIMIT 1
)
SELECT ou.id, ou.parent_id, ou.title, ou.codekey AS codeKey, ou.nodeType, ou.address_id,
    CAST(EXISTS (SELECT 1 FROM tblActionLog l WHERE l.action = 22 AND l.logObject_id = ou.id
                 AND NOT EXISTS (SELECT 1 FROM lastImport i WHERE l.created < i.created OR l.user_id = i.user_id)) AS int) AS isManuallyUpdated
FROM below b JOIN tblOrganisationUnits ou ON ou.id = b.id
WHERE (b.depth > 0 OR ifnull(@includeStartNode, 1) = 1)
  AND ou.id IN (SELECT id FROM dbo.fn_GetManagedOrganisationUnits(@user_id, @mandator_id,
      (SELECT COUNT(*) FROM tableUsers u JOIN tblRolesFunctions rf ON rf.mandator_id = u.mandator_id AND rf.role_id = u.securityId
       WHERE u.intUserCn = @user_id AND rf.function_id = 258)))
ORDER BY b.depth, ou.title;
