-- sp_DeleteUserScorePhysical @educationTime_id: deletes a score (education time) and the scores that refer to it
DELETE FROM tblUserItemScores WHERE referenceScore_id = @educationTime_id;
DELETE FROM tblUserItemScores WHERE id = @educationTime_id;
