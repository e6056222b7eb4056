-- sp_StatsGetReCertificationItems @mandator_id, @multiMandator, @isAuthorizedForAllTgsContent, @targetGroups typeIntList, @organisationUnits typeGuidList, @availableCertificationTypes typeIntList: the items with a recertification (certification type among the available ones) of the mandator (of all mandators with @multiMandator 1) that users have recertification data of (tblStatusUserItemOverride), of the target groups and organisation units given (with the units below); without @isAuthorizedForAllTgsContent only items the given target groups get through their education offers: id, title, certificationType, certYearlyStartYear
SELECT i.id, i.title, i.certificationType, i.certYearlyStartYear
FROM vItemsCurrent i
WHERE i.deleted IS NULL AND (@multiMandator = 1 OR i.mandator_id = @mandator_id)
  AND i.certificationType IN (SELECT id FROM @availableCertificationTypes)
  AND EXISTS (SELECT 1 FROM tblStatusUserItemOverride o JOIN v_Users u ON u.intUserCn = o.user_id
      WHERE o.item_id = i.id AND (@multiMandator = 1 OR u.mandator_id = @mandator_id)
        AND (NOT EXISTS (SELECT 1 FROM @targetGroups) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroups t ON t.id = ut.targetGroup_id))
        AND (NOT EXISTS (SELECT 1 FROM @organisationUnits) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
            WHERE b.ancestor_id IN (SELECT id FROM @organisationUnits))))
  AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR i.id IN (SELECT x.item_id FROM vUserEduOfferItems x JOIN @targetGroups t ON t.id = x.targetGroup_id))
ORDER BY i.title;
