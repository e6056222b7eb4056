-- sp_DeleteTalnoniaModulePhysical @id: deletes a Talnonia seminar
DELETE FROM tblTalnoniaSeminars WHERE id = @id;
