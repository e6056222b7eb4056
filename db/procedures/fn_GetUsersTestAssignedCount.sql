-- fn_GetUsersTestAssignedCount(@selectedUsers, @test_id): how many of the selected users (typeIntList) get the test, through their target groups' education offers or directly
SELECT count(*) FROM (SELECT DISTINCT s.id FROM @selectedUsers s
    WHERE s.id IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id = @test_id) OR s.id IN (SELECT user_id FROM tblUserItemAssignments WHERE item_id = @test_id))
