-- fn_GetGroupTestParticipantsCount(@moduleId, @testId): how many users take part in the group test of the module: those
-- with a test session (not deleted) of the test in the module, TAS writing one for each participant; 0 when the test is
-- no group test
SELECT count(DISTINCT ps.user_id) FROM tblTasTestSessions ps JOIN tblTasTests pt ON pt.id = ps.test_id AND pt.isGroupTest = 1
WHERE ps.module_id = @moduleId AND ps.test_id = @testId AND ps.deleted IS NULL
