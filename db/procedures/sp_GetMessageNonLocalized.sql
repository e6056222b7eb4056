-- sp_GetMessageNonLocalized @messageId: a message with the ids of its texts and who created and changed it
SELECT m.* FROM vMessages m WHERE m.id = @messageId;
