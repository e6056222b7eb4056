-- sp_GetChat @chat_id: the MS Teams chat id and address of a chat
SELECT id, teamsChatId, webURL FROM tblChats WHERE id = @chat_id;
