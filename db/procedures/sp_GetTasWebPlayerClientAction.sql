-- sp_GetTasWebPlayerClientAction @testsession_id: the action the web player of the test session is to do
SELECT webPlayerClientAction FROM tblTasTestSessions WHERE id = @testsession_id;
