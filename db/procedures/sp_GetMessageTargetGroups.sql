-- sp_GetMessageTargetGroups @messageId: the ids of the target groups a message is meant for
SELECT targetGroup_id FROM tblMessagesTargetGroups WHERE message_id = @messageId ORDER BY targetGroup_id;
