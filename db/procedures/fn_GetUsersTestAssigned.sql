-- fn_GetUsersTestAssigned(@selectedUsers, @test_id): the ids of the selected users (typeIntList) who get the test,
-- through their target groups' education offers or directly
SELECT DISTINCT s.id FROM @selectedUsers s
WHERE s.id IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id = @test_id) OR s.id IN (SELECT user_id FROM tblUserItemAssignments WHERE item_id = @test_id)
