-- sp_GetChatTargetGroups @chat_id: the target groups whose users take part in a chat
SELECT tg.id, tg.title, ifnull(tg.titleForLearners, tg.title) AS titleForLearners
FROM tblChatsTargetGroups c JOIN tblTargetGroups tg ON tg.id = c.targetGroup_id
WHERE c.chat_id = @chat_id ORDER BY tg.title;
