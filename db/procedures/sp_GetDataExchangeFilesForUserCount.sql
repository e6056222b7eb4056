-- sp_GetDataExchangeFilesForUserCount @mandator_id, @user_id, @includeDownloaded, @count OUTPUT: the number of files in the mandator's information exchange areas open to the user that others put there (@includeDownloaded 0: only those the user has not downloaded yet)
SELECT count(*) AS [@count]
FROM tblDataExchangeFiles x
JOIN vItemsCurrent a ON a.id = x.dataExchange_id AND a.mandator_id = @mandator_id
WHERE x.deleted IS NULL AND x.user_id <> @user_id
  AND (ifnull(@includeDownloaded, 0) = 1
       OR NOT EXISTS (SELECT 1 FROM tblDataExchangeFilesDownloads d WHERE d.dataExchangeFile_id = x.id AND d.user_id = @user_id))
  AND dbo.fn_IsAreaBlockedForUser(@user_id, x.dataExchange_id, 5) = 0;
