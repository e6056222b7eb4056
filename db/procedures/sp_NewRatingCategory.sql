-- sp_NewRatingCategory @localizedTitles, @localizedTitlesForLearners, @localizedDescriptions, @isCommentPossible, @itemTypes, @excludeCategoryFromRelatedItems, @isMultiMandator, @creatingUser_id, @RatingCategoryId OUTPUT: creates a rating category of the creating user’s mandator (none when multi-mandator) with its texts and item types, sorted last; with @excludeCategoryFromRelatedItems the existing items of those types (of that mandator; of all when multi-mandator) leave the category out (tblItemExcludedRatingCategories)
SET @RatingCategoryId = newid();
SET @titleId = newid();
SET @titleForLearnersId = CASE WHEN EXISTS (SELECT 1 FROM @localizedTitlesForLearners) THEN newid() END;
SET @descriptionId = CASE WHEN EXISTS (SELECT 1 FROM @localizedDescriptions) THEN newid() END;
INSERT INTO tblResources (id, language_id, text) SELECT @titleId, "key", "value" FROM @localizedTitles;
INSERT INTO tblResources (id, language_id, text) SELECT @titleForLearnersId, "key", "value" FROM @localizedTitlesForLearners;
INSERT INTO tblResources (id, language_id, text) SELECT @descriptionId, "key", "value" FROM @localizedDescriptions;
INSERT INTO tblRatingCategories (id, mandator_id, titleId, titleForLearnersId, descriptionId, isCommentPossible, sortOrder, created, createdBy)
SELECT @RatingCategoryId, CASE WHEN @isMultiMandator = 1 THEN NULL ELSE (SELECT mandator_id FROM tableUsers WHERE intUserCn = @creatingUser_id) END,
    @titleId, @titleForLearnersId, @descriptionId, @isCommentPossible,
    (SELECT ifnull(max(sortOrder), 0) + 1 FROM tblRatingCategories), getdate(), @creatingUser_id;
INSERT INTO tblRatingCategoriesItemTypes (category_id, itemType_id) SELECT DISTINCT @RatingCategoryId, id FROM @itemTypes;
INSERT OR IGNORE INTO tblItemExcludedRatingCategories (item_id, ratingCategory_id)
SELECT i.id, c.id FROM tblRatingCategories c JOIN vItemsCurrent i ON (c.mandator_id IS NULL OR i.mandator_id = c.mandator_id) AND i.deleted IS NULL
WHERE c.id = @RatingCategoryId AND ifnull(@excludeCategoryFromRelatedItems, 0) = 1
  AND i.itemType_id IN (SELECT itemType_id FROM tblRatingCategoriesItemTypes WHERE category_id = @RatingCategoryId);
