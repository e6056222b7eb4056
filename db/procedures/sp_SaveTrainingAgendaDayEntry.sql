-- sp_SaveTrainingAgendaDayEntry @id OUTPUT, @agendaDay_id, @orderId, @duration, @type, @topic, @topic_id, @content, @content_id, @target, @method, @competence, @media, @isScoreable, @current_user_id: creates (id NULL) or changes an entry of an agenda day; return status 1 when the day does not exist
SELECT ifnull(@id, newid()) AS [@id];
SELECT 1 AS [@RETURN_VALUE] WHERE NOT EXISTS (SELECT 1 FROM tblTrainingAgendaDays WHERE id = @agendaDay_id);
INSERT OR IGNORE INTO tblTrainingAgendaDayEntries (id, agendaDay_id)
SELECT @id, @agendaDay_id WHERE EXISTS (SELECT 1 FROM tblTrainingAgendaDays WHERE id = @agendaDay_id);
UPDATE tblTrainingAgendaDayEntries SET agendaDay_id = @agendaDay_id, orderId = ifnull(@orderId, 0), duration = ifnull(@duration, 0),
    type = ifnull(@type, 0), topic = @topic, topic_id = @topic_id, content = @content, content_id = @content_id, target = @target,
    method_codeKey = @method, competence = @competence, media = @media, isScoreable = ifnull(@isScoreable, 0),
    changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @id AND EXISTS (SELECT 1 FROM tblTrainingAgendaDays WHERE id = @agendaDay_id);
