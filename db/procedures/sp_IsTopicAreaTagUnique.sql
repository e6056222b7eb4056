-- sp_IsTopicAreaTagUnique @topicAreaId, @tag: 1 if no other topic area (of the same mandator, not deleted) has the tag.
SELECT CAST(CASE WHEN EXISTS (
    SELECT 1 FROM tblTopicAreas t
    WHERE t.tag = @tag AND t.id <> @topicAreaId AND t.deleted IS NULL
      AND (NOT EXISTS (SELECT 1 FROM tblTopicAreas o WHERE o.id = @topicAreaId)
           OR t.mandator_id = (SELECT o.mandator_id FROM tblTopicAreas o WHERE o.id = @topicAreaId)))
  THEN 0 ELSE 1 END AS bit) AS isUnique;
