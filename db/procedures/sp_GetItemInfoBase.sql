-- sp_GetItemInfoBase @item_id, @version: what the info page of an item shows of every item (title, title for learners,
-- tag, description, trainer info, type), of the given version, else the current one.
SELECT i.id, i.version, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag,
       i.description, i.trainerInfo, i.educationTime, i.image_file_id, i.learningContent
FROM tblItems i
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
