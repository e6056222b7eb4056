-- sp_GetUserQualificationDetails @user_id, @qualification_id, @intervalStart, @intervalEnd: the items of the
-- qualification the user passed in the interval (confirmed) with the education time each gives and when he passed it
SELECT h.id AS status_id, i.id AS item_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.itemType_id,
       h.startDate AS statusDate, i.educationTime, qi.sortOrder
FROM tblQualificationsItems qi
JOIN vItemsCurrent i ON i.id = qi.item_id
JOIN tblStatusUserItemHistory h ON h.item_id = i.id AND h.user_id = @user_id AND h.status = 2 AND h.confirmed = 1
WHERE qi.qualification_id = @qualification_id AND h.startDate >= @intervalStart AND h.startDate <= @intervalEnd
ORDER BY h.startDate, qi.sortOrder;
