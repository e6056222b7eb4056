-- sp_CreateTrainingAgendaContent @Id, @isScorable, @userId, @mainVersion OUTPUT: the settings of an agenda content whose object row was saved; mainVersion: the object's current version
INSERT INTO tblTrainingAgendaContents (id, isScorable, changed, changedBy_user_id) VALUES (@Id, ifnull(@isScorable, 0), getdate(), @userId);
SELECT ifnull((SELECT MAX(version) FROM tblObjects WHERE id = @Id), 1) AS [@mainVersion];
