-- sp_SaveUserGDVAttributes @user_id, @mandator_id, @bdl, @current_user_id: stores the user's GDV attributes.
INSERT INTO tblUserGDVAttributes (user_id, mandator_id, bdl, modified, modifiedBy)
VALUES (@user_id, @mandator_id, @bdl, getdate(), @current_user_id)
ON CONFLICT (user_id) DO UPDATE SET bdl = excluded.bdl, modified = excluded.modified, modifiedBy = excluded.modifiedBy;
