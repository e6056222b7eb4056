-- sp_CreateTalnoniaSeminar @mandator_id, @title, @description, @current_user_id: creates a Talnonia seminar of the mandator
INSERT INTO tblTalnoniaSeminars (id, mandator_id, title, description, created, createdBy_user_id)
VALUES (newid(), @mandator_id, @title, @description, getdate(), @current_user_id);
