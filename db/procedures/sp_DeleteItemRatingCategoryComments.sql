-- sp_DeleteItemRatingCategoryComments @commentIds typeGuidList, @deletingUserId: removes the comments of the given ratings (tblUsersItemsRatings ids; the ratings stay), noting when and by whom
UPDATE tblUsersItemsRatings SET comment = NULL, commentDeleted = getdate(), commentDeletedBy = @deletingUserId
WHERE id IN (SELECT id FROM @commentIds) AND comment IS NOT NULL;
