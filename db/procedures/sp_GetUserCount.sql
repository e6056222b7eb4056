-- sp_GetUserCount @current_user_id, @item_id, @module_id, @orgUnitIds typeGuidList, @targetGroupIds typeIntList, @childManagersOnly: UserCount, how many users get the item (through their target groups' education offers or directly) or the module (through their target groups' education offers), of the target groups and organisation units given (the units below them too unless @childManagersOnly), of those the current user may see
SELECT CAST(count(*) AS int) AS UserCount FROM v_Users u
WHERE (u.intUserCn IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id = @item_id OR module_id = @module_id)
       OR u.intUserCn IN (SELECT user_id FROM tblUserItemAssignments WHERE item_id = @item_id))
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1;
