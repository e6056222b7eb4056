-- sp_TileEducationCard @userId, @mandatorId, @DefaultLanguageId, @recordsPerPage, @EducationCardDisplayHistoryOfLearningPrograms,
-- @EducationCardDisplayHistoryOfTest, @EducationCardDisplayHistoryOfTrainings, @EducationCardDisplayHistoryOfDocuments,
-- @EducationCardDisplayHistoryOfModules, @recordsInDatabase (out): the user's education card: the newest @recordsPerPage
-- (all without it) items of the mandator he passed (status 2 in his status history; id: that status entry, item_id,
-- version, type, image_file_id, titleForLearner, description), that show in the education card, of the kinds the
-- mandator shows (learning programs: themes, tests, trainings: training events and titles, documents, modules).
-- @DefaultLanguageId: an item has one text in its own language (tblItems), there is none per language to choose; the
-- texts are those of the item.
DROP TABLE IF EXISTS temp.educationCardFound;
CREATE TEMP TABLE educationCardFound AS
SELECT h.id AS history_id
FROM tblStatusUserItemHistory h
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE h.user_id = @userId AND h.status = 2 AND i.mandator_id = @mandatorId AND i.deleted IS NULL
  AND i.isVisibleInEducationCard = 1
  AND ((i.itemType_id = 1 AND ifnull(@EducationCardDisplayHistoryOfLearningPrograms, 0) = 1)
       OR (i.itemType_id = 0 AND ifnull(@EducationCardDisplayHistoryOfTest, 0) = 1)
       OR (i.itemType_id IN (2, 8) AND ifnull(@EducationCardDisplayHistoryOfTrainings, 0) = 1)
       OR (i.itemType_id = 6 AND ifnull(@EducationCardDisplayHistoryOfDocuments, 0) = 1)
       OR (i.itemType_id = 1001 AND ifnull(@EducationCardDisplayHistoryOfModules, 0) = 1));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.educationCardFound;

SELECT h.id, h.item_id, i.version, i.itemType_id AS type, i.image_file_id, ifnull(i.titleForLearners, i.title) AS titleForLearner,
       i.description, h.startDate AS statusDate
FROM tblStatusUserItemHistory h
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE h.id IN (SELECT history_id FROM temp.educationCardFound)
ORDER BY h.startDate DESC
LIMIT ifnull(@recordsPerPage, -1);

DROP TABLE temp.educationCardFound;
