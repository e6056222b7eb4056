-- sp_GetTrainingTitlesByTest @test_id, @currentUser_id, @hasFullItemRight: the training titles that use the test (as their test or their event feedback poll) and that the user may see (@hasFullItemRight, or he owns the item, its global right is read or write, or an organisation unit of his has a right on it)
SELECT tt.id, tt.mandator_id, i.title, i.titleForLearners, i.tag, tt.workflow, tt.department, tt.isArchived,
    CAST(CASE WHEN tt.test_id = @test_id THEN 0 ELSE 1 END AS bit) AS isEventFeedback
FROM tblTrainingTitles tt JOIN vItemsCurrent i ON i.id = tt.id
WHERE (tt.test_id = @test_id OR tt.eventFeedback_id = @test_id)
    AND (ifnull(@hasFullItemRight, 0) = 1 OR i.owner_id = @currentUser_id OR i.rightGlobal > 0
        OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                   WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @currentUser_id))
ORDER BY i.title;
