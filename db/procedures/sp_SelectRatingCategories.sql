-- sp_SelectRatingCategories @mandatorId, @isMultiMandator, @languageId, @fallbackLanguageId, @pageIndex, @recordsPerPage, @itemTypeFilter, @globalFilter1, @globalFilter2, @lastModifiedByFilter1, @lastModifiedByFilter2, @totalRecords OUTPUT: one page of the mandator’s rating categories (all when multi-mandator) in sort order, titled in the language (else the fallback)
SELECT (SELECT count(*) FROM (
    SELECT c.id,
        ifnull((SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @languageId),
               (SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @fallbackLanguageId)) AS title,
        ifnull(mu.firstname || ' ' || mu.lastname, cu.firstname || ' ' || cu.lastname) AS lastModifiedBy
    FROM tblRatingCategories c
    LEFT JOIN tableUsers cu ON cu.intUserCn = c.createdBy
    LEFT JOIN tableUsers mu ON mu.intUserCn = c.modifiedBy
    WHERE c.deleted IS NULL AND (@isMultiMandator = 1 OR c.mandator_id = @mandatorId)
      AND (NOT EXISTS (SELECT 1 FROM @itemTypeFilter) OR EXISTS (SELECT 1 FROM tblRatingCategoriesItemTypes t JOIN @itemTypeFilter f ON f.id = t.itemType_id WHERE t.category_id = c.id))
) x WHERE (@globalFilter1 IS NULL OR x.title LIKE @globalFilter1) AND (@globalFilter2 IS NULL OR x.title LIKE @globalFilter2)
      AND (@lastModifiedByFilter1 IS NULL OR x.lastModifiedBy LIKE @lastModifiedByFilter1)
      AND (@lastModifiedByFilter2 IS NULL OR x.lastModifiedBy LIKE @lastModifiedByFilter2)) AS [@totalRecords];
SELECT * FROM (
    SELECT c.id,
        ifnull((SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @languageId),
               (SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @fallbackLanguageId)) AS title,
        ifnull((SELECT text FROM tblResources WHERE id = c.titleForLearnersId AND language_id = @languageId),
               (SELECT text FROM tblResources WHERE id = c.titleForLearnersId AND language_id = @fallbackLanguageId)) AS titleForLearners,
        ifnull((SELECT text FROM tblResources WHERE id = c.descriptionId AND language_id = @languageId),
               (SELECT text FROM tblResources WHERE id = c.descriptionId AND language_id = @fallbackLanguageId)) AS description,
        CAST((SELECT count(*) FROM tblResources WHERE id = c.titleId) AS int) AS titleLanguageCount,
        (SELECT group_concat(itemType_id, ',') FROM tblRatingCategoriesItemTypes WHERE category_id = c.id) AS itemTypes,
        c.isCommentPossible, c.sortOrder,
        CAST(ifnull(c.modified, c.created) AS datetime) AS lastModified,
        ifnull(mu.firstname || ' ' || mu.lastname, cu.firstname || ' ' || cu.lastname) AS lastModifiedBy
    FROM tblRatingCategories c
    LEFT JOIN tableUsers cu ON cu.intUserCn = c.createdBy
    LEFT JOIN tableUsers mu ON mu.intUserCn = c.modifiedBy
    WHERE c.deleted IS NULL AND (@isMultiMandator = 1 OR c.mandator_id = @mandatorId)
      AND (NOT EXISTS (SELECT 1 FROM @itemTypeFilter) OR EXISTS (SELECT 1 FROM tblRatingCategoriesItemTypes t JOIN @itemTypeFilter f ON f.id = t.itemType_id WHERE t.category_id = c.id))
) x WHERE (@globalFilter1 IS NULL OR x.title LIKE @globalFilter1) AND (@globalFilter2 IS NULL OR x.title LIKE @globalFilter2)
      AND (@lastModifiedByFilter1 IS NULL OR x.lastModifiedBy LIKE @lastModifiedByFilter1)
      AND (@lastModifiedByFilter2 IS NULL OR x.lastModifiedBy LIKE @lastModifiedByFilter2)
ORDER BY x.sortOrder
LIMIT @recordsPerPage OFFSET @pageIndex * @recordsPerPage;
