-- sp_GetTargetGroups @mandator_id, @recordsInDatabase OUTPUT, @recordsPerPage, @cursorPos, @sortOrder, @isAuthorizedForAllTargetGroups,
-- @isAuthorizedForAllOUTargetGroups, @current_user_id, @hasNoUsers, @isNotAssignedToEduOffers, @createdByUserID, @filter,
-- @filterBy, @sortBy, @isAssignedToQualification, @filter_modifyBy: a page (from row @cursorPos, 1-based, @recordsPerPage
-- rows, all when NULL) of the mandator target groups the user may see: all of them, or those he owns or manages (and
-- with @isAuthorizedForAllOUTargetGroups those his organisation units have a right on); filtered by title (or
-- description when @filterBy is description), by the login of who changed them last and by their creator; only those
-- without users (@hasNoUsers 1), without education offers (@isNotAssignedToEduOffers 1), of a qualification
-- (@isAssignedToQualification 1); ordered by title (or @sortBy: description, modified, userCount; @sortOrder 1:
-- descending); @recordsInDatabase: how many there are in all.
DROP TABLE IF EXISTS temp.tgPage;
CREATE TEMP TABLE tgPage AS
SELECT tg.id,
    (SELECT COUNT(*) FROM tblUsersTargetGroups utg WHERE utg.targetGroup_id = tg.id) AS userCount,
    (SELECT descUserCn FROM tableUsers WHERE intUserCn = tg.modifiedBy) AS modifiedBy
FROM tblTargetGroups tg
WHERE tg.mandator_id = @mandator_id
  AND (ifnull(@isAuthorizedForAllTargetGroups, 0) = 1 OR tg.owner_id = @current_user_id
       OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @current_user_id)
       OR (ifnull(@isAuthorizedForAllOUTargetGroups, 0) = 1 AND EXISTS (
           SELECT 1 FROM tblTargetGroupsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
           WHERE p.targetGroupVersioning_id = tg.versioning_id AND p.permission > 0 AND uo.user_id = @current_user_id)))
  AND (@filter IS NULL OR (CASE WHEN @filterBy = 'description' THEN tg.description ELSE tg.title END) LIKE '%' || @filter || '%')
  AND (@filter_modifyBy IS NULL OR EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = tg.modifiedBy AND descUserCn LIKE '%' || @filter_modifyBy || '%'))
  AND (@createdByUserID IS NULL OR tg.createdBy = @createdByUserID)
  AND (ifnull(@hasNoUsers, 0) = 0 OR NOT EXISTS (SELECT 1 FROM tblUsersTargetGroups utg WHERE utg.targetGroup_id = tg.id))
  AND (ifnull(@isNotAssignedToEduOffers, 0) = 0 OR NOT EXISTS (SELECT 1 FROM tblEduOfferTargetGroups e WHERE e.targetGroup_id = tg.id))
  AND (ifnull(@isAssignedToQualification, 0) = 0 OR EXISTS (SELECT 1 FROM tblQualificationsTargetGroups q WHERE q.targetGroup_id = tg.id));

SELECT COUNT(*) AS [@recordsInDatabase] FROM tgPage;

SELECT tg.id, tg.versioning_id, tg.title, tg.description, tg.version, tg.created, tg.modified,
    CAST(p.userCount AS int) AS userCount, CAST(p.modifiedBy AS nvarchar(255)) AS modifiedBy
FROM tblTargetGroups tg JOIN tgPage p ON p.id = tg.id
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) = 0 THEN CASE lower(ifnull(@sortBy, '')) WHEN 'description' THEN tg.description
        WHEN 'modified' THEN tg.modified WHEN 'usercount' THEN p.userCount ELSE tg.title END END ASC,
    CASE WHEN @sortOrder = 1 THEN CASE lower(ifnull(@sortBy, '')) WHEN 'description' THEN tg.description
        WHEN 'modified' THEN tg.modified WHEN 'usercount' THEN p.userCount ELSE tg.title END END DESC,
    tg.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE tgPage;

SELECT 0 AS [@RETURN_VALUE];
