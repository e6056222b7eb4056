-- fn_UserHasImporterID(@user_id): 1 when the user was brought in by an importer (tableUsers.importer_id set), else 0.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id AND importer_id IS NOT NULL) THEN 1 ELSE 0 END
