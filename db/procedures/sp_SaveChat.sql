-- sp_SaveChat @chat_id, @teamsChatId, @webURL: the MS Teams chat a chat is bound to and its address
INSERT INTO tblChats (id, teamsChatId, webURL, modified) VALUES (@chat_id, @teamsChatId, @webURL, getdate())
ON CONFLICT (id) DO UPDATE SET teamsChatId = excluded.teamsChatId, webURL = excluded.webURL, modified = excluded.modified;
