-- sp_SaveTasGroupTestState @test_id, @module_id, @testSessionState, @testPartIndex, @questionIndex, @action_id: saves where the group test of the module stands (a missing @action_id keeps the last action)
INSERT INTO tblTasGroupTestStates (test_id, module_id, testSessionState, testPartIndex, questionIndex, action_id, changed)
VALUES (@test_id, @module_id, @testSessionState, @testPartIndex, @questionIndex, ifnull(@action_id, 0), getdate())
ON CONFLICT (test_id, module_id) DO UPDATE SET testSessionState = excluded.testSessionState, testPartIndex = excluded.testPartIndex,
    questionIndex = excluded.questionIndex, action_id = ifnull(@action_id, action_id), changed = excluded.changed;
