-- sp_SetTasWebPlayerClientAction @testsession_id, @action_id: what the web player of the test session is to do next (refresh, close, delete)
UPDATE tblTasTestSessions SET webPlayerClientAction = @action_id WHERE id = @testsession_id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
