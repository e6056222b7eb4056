-- sp_SaveTrainingAgendaContent @Id, @isScorable, @userId, @mainVersion OUTPUT: changes the settings of an agenda content; return status 1 when there is no such content; mainVersion: the object's current version
UPDATE tblTrainingAgendaContents SET isScorable = ifnull(@isScorable, 0), changed = getdate(), changedBy_user_id = @userId WHERE id = @Id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
SELECT ifnull((SELECT MAX(version) FROM tblObjects WHERE id = @Id), 1) AS [@mainVersion];
