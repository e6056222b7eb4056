-- sp_GetUsersCreditPoints @user_id, @from, @to, @qualification_id, @includeUnconfirmed: the education time (credit points) the user acquired with items passed in the time span (only items of the qualification when given; unconfirmed ones too with @includeUnconfirmed)
SELECT h.id AS status_id, i.id AS item_id, i.title, i.itemType_id, h.startDate AS statusDate, i.educationTime AS creditPoints, h.confirmed
FROM tblStatusUserItemHistory h
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE h.user_id = @user_id AND h.status = 2 AND h.startDate >= @from AND h.startDate <= @to
  AND (@includeUnconfirmed = 1 OR h.confirmed = 1)
  AND (@qualification_id IS NULL OR EXISTS (SELECT 1 FROM tblQualificationsItems qi WHERE qi.qualification_id = @qualification_id AND qi.item_id = i.id))
ORDER BY h.startDate;
