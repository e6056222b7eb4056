-- sp_GetItemsForTgs @itemType, @targetGroupIds (typeIntList), @orgUnitIds (typeGuidList), @isAuthorizedForAllTgsContent,
-- @isOUAvailable: the items (id, title; of the type, if given; not deleted) the members of the target groups have
-- through them: the education offers of the target groups, their modules and the modules' items (vUserItems); no target
-- group given: those of all target groups if the caller may see the content of all, else none; with @isOUAvailable and
-- organisation units given only what members of those units have.
SELECT DISTINCT i.id, i.title
FROM vUserItems ui
JOIN tblEduOfferTargetGroups et ON et.eduOffer_id = ui.eduOffer_id
JOIN tblUsersTargetGroups ut ON ut.UserCn = ui.user_id AND ut.targetGroup_id = et.targetGroup_id
JOIN vItemsCurrent i ON i.id = ui.item_id AND i.deleted IS NULL
WHERE ui.assignedType_id = 1
  AND (@itemType IS NULL OR @itemType = 100 OR i.itemType_id = @itemType)
  AND (et.targetGroup_id IN (SELECT id FROM @targetGroupIds)
       OR (NOT EXISTS (SELECT 1 FROM @targetGroupIds) AND @isAuthorizedForAllTgsContent = 1))
  AND (ifnull(@isOUAvailable, 0) = 0 OR NOT EXISTS (SELECT 1 FROM @orgUnitIds)
       OR ui.user_id IN (SELECT user_id FROM tblUsersOrganisationUnits WHERE organisationunit_id IN (SELECT id FROM @orgUnitIds)))
ORDER BY i.title;
