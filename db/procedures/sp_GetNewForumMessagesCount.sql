-- sp_GetNewForumMessagesCount @mandator_id, @user_id, @onlyTopics, @count OUTPUT: the number of postings (@onlyTopics: of topics only) in the mandator's forums open to the user that others wrote and the user has not read yet
SELECT count(*) AS [@count]
FROM tblForumMessages m
JOIN vItemsCurrent f ON f.id = m.forum_id AND f.mandator_id = @mandator_id
WHERE m.deleted IS NULL AND m.user_id <> @user_id AND (ifnull(@onlyTopics, 0) = 0 OR m.parent_id IS NULL)
  AND NOT EXISTS (SELECT 1 FROM tblForumMessagesRead r WHERE r.message_id = m.id AND r.user_id = @user_id)
  AND dbo.fn_IsAreaBlockedForUser(@user_id, m.forum_id, 4) = 0;
