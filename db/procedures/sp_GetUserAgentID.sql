-- sp_GetUserAgentID @userID, @mandatorID: the agent id of the user of the mandator: his register number (the number
-- under which the insurance agent is registered, tableUsers.registernumber); '' when he has none, no row when the user
-- is no user of that mandator.
SELECT ifnull(registernumber, '') AS agentId
FROM tableUsers
WHERE intUserCn = @userID AND mandator_id = @mandatorID;
