-- sp_GetTargetGroupsByTest @mandator_id, @test_id, @user_id: the mandator's target groups that get the test (an item of
-- a module of an education offer they are assigned to) and that the user may see: all of them when his role has the
-- function FcnIsAuthorizedForAllTGs (257), else those he owns or manages; with the number of their users (userCount).
SELECT DISTINCT tg.id, tg.title, tg.description,
    CAST((SELECT COUNT(*) FROM tblUsersTargetGroups u WHERE u.targetGroup_id = tg.id) AS int) AS userCount
FROM tblTargetGroups tg
JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = tg.id
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0 AND mi.item_id = @test_id
WHERE tg.mandator_id = @mandator_id
  AND (tg.owner_id = @user_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @user_id)
       OR EXISTS (SELECT 1 FROM tableUsers u JOIN tblRolesFunctions rf ON rf.mandator_id = u.mandator_id AND rf.role_id = u.securityId
                  WHERE u.intUserCn = @user_id AND rf.function_id = 257))
ORDER BY tg.title;
