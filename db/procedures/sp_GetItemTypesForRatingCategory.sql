-- sp_GetItemTypesForRatingCategory @categoryId: the item types a rating category applies to
SELECT itemType_id FROM tblRatingCategoriesItemTypes WHERE category_id = @categoryId ORDER BY itemType_id;
