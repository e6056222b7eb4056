-- sp_RegisterMailBurst @mandator_id, @sender_user_id, @generatorCodeKey, @subject, @body, @attachmentFileNames, @registered, @isActive, @item_id, @burst_id OUTPUT: registers a mail burst (a mail sent to several recipients at once) and answers its id
SELECT newid() AS [@burst_id];
INSERT INTO tblMailTransfer (id, mandator_id, sender_user_id, generatorCodeKey, subject, body, attachmentFileNames, registered, isActive, item_id)
VALUES (@burst_id, @mandator_id, @sender_user_id, @generatorCodeKey, @subject, @body, @attachmentFileNames, ifnull(@registered, getdate()), ifnull(@isActive, 1), @item_id);
