-- sp_GetUsersTrainersByFilter @current_user_id, @pattern1, @pattern2, @sortOrder, @orgUnitIds, @targetGroupIds, @cursorPos, @recordsPerPage, @tgm_user_id, @role_id, @onlyWithMail, @division, @login, @mandator_id, @isTrainer: a page of the users (not deleted, no technical users) of the mandator
-- (all when none is given) to choose trainers from: login, first or last name like @pattern1 (and @pattern2), the login @login, the role @role_id, a business mail address (@onlyWithMail 1), division like @division, in one of @orgUnitIds (typeGuidList) and of
-- @targetGroupIds (typeIntList) when they have rows, with @tgm_user_id only users of target groups he owns or manages, @isTrainer 1/0: only users who are / are not (not deleted) trainers. Each row with isTrainer (and trainer_id), isCurrentUser (the user
-- @current_user_id) and recordsInDatabase (the number of all matches). sortOrder (BOTrainers.SortSpec, odd: descending): last name, first name, login.
DROP TABLE IF EXISTS temp.usersTrainersByFilter;
CREATE TEMP TABLE usersTrainersByFilter AS
SELECT u.intUserCn AS id, (SELECT tr.id FROM tblTrainers tr WHERE tr.user_id = u.intUserCn AND tr.isDeleted = 0 LIMIT 1) AS trainer_id
FROM tableUsers u LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.deleted = 0 AND u.userType IS NULL AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
    AND (@pattern1 IS NULL OR u.descUserCn LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.lastname LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.descUserCn LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.lastname LIKE @pattern2)
    AND (@login IS NULL OR u.descUserCn = @login) AND (@role_id IS NULL OR u.securityId = @role_id)
    AND (ifnull(@onlyWithMail, 0) = 0 OR ifnull(c.email, '') <> '') AND (@division IS NULL OR u.division LIKE @division)
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN @orgUnitIds o ON o.id = uo.organisationunit_id))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id))
    AND (@tgm_user_id IS NULL OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
        WHERE tg.owner_id = @tgm_user_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @tgm_user_id)));
DELETE FROM temp.usersTrainersByFilter WHERE @isTrainer IS NOT NULL AND (trainer_id IS NOT NULL) <> (@isTrainer = 1);

SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, u.title, c.email, u.mandator_id, u.securityId, u.division, u.blocked,
    CAST(f.trainer_id AS uniqueidentifier) AS trainer_id, CAST(CASE WHEN f.trainer_id IS NULL THEN 0 ELSE 1 END AS bit) AS isTrainer,
    CAST(CASE WHEN u.intUserCn = @current_user_id THEN 1 ELSE 0 END AS bit) AS isCurrentUser,
    CAST((SELECT COUNT(*) FROM temp.usersTrainersByFilter) AS int) AS recordsInDatabase
FROM temp.usersTrainersByFilter f JOIN tableUsers u ON u.intUserCn = f.id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY CASE ifnull(@sortOrder, 0) WHEN 0 THEN u.lastname WHEN 2 THEN u.firstname WHEN 4 THEN u.descUserCn END ASC,
    CASE @sortOrder WHEN 1 THEN u.lastname WHEN 3 THEN u.firstname WHEN 5 THEN u.descUserCn END DESC, u.lastname, u.firstname
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.usersTrainersByFilter;
