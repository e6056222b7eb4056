-- sp_GetQualificationItem @item_id, @user_id: an item as a qualification shows it: title, type, education time, the
-- qualifications holding it, and when the user last passed it (confirmed)
SELECT i.id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.itemType_id, i.educationTime, i.description,
       CAST((SELECT count(*) FROM tblQualificationsItems qi JOIN tblObjects o ON o.id = qi.qualification_id AND o.isTempVersion = 0 AND o.deleted IS NULL
             WHERE qi.item_id = i.id) AS int) AS qualificationCount,
       CAST((SELECT max(h.startDate) FROM tblStatusUserItemHistory h WHERE h.user_id = @user_id AND h.item_id = i.id AND h.status = 2 AND h.confirmed = 1) AS datetime) AS lastPassedDate
FROM vItemsCurrent i
WHERE i.id = @item_id;
