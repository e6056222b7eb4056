-- fn_GetUsersTestAssignedCount(@selectedUsers, @test_id): how many of the selected users (typeIntList) get the test
-- (fn_GetUsersTestAssigned)
SELECT count(*) FROM fn_GetUsersTestAssigned(@selectedUsers, @test_id)
