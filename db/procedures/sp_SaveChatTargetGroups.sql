-- sp_SaveChatTargetGroups @chat_id, @targetGroup_ids typeIntList: the target groups whose users take part in a chat (replaces the former ones)
DELETE FROM tblChatsTargetGroups WHERE chat_id = @chat_id;
INSERT INTO tblChatsTargetGroups (chat_id, targetGroup_id) SELECT DISTINCT @chat_id, id FROM @targetGroup_ids;
