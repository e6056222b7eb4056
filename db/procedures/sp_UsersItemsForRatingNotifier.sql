-- sp_UsersItemsForRatingNotifier @initialNotificationMailCodekey, @reminderMailCodekey: the users to ask for the rating of an item they finished (rateable item, latest status passed or failed, no rating yet) with the mail to send: the initial notification when none of that codekey went to the user for the item (tblMails, context_id the item), else the reminder when the item asks for one (ratingReminderWeeks) that many weeks after the initial notification and none was sent
SELECT x.user_id, x.item_id, x.mandator_id, x.language_id, x.title, x.titleForLearners,
    CASE WHEN x.initialSent IS NULL THEN @initialNotificationMailCodekey ELSE @reminderMailCodekey END AS mailCodekey
FROM (
    SELECT h.user_id, i.id AS item_id, u.mandator_id, u.language_id, i.title, i.titleForLearners, i.ratingReminderWeeks,
        (SELECT min(m.created) FROM tblMails m WHERE m.codekey = @initialNotificationMailCodekey AND m.user_id = h.user_id AND m.context_id = i.id) AS initialSent,
        EXISTS (SELECT 1 FROM tblMails m WHERE m.codekey = @reminderMailCodekey AND m.user_id = h.user_id AND m.context_id = i.id) AS reminderSent
    FROM vUserItemLastStatus h
    JOIN vItemsCurrent i ON i.id = h.item_id AND i.isRateable = 1 AND i.deleted IS NULL
    JOIN v_Users u ON u.intUserCn = h.user_id
    WHERE h.status IN (2, 3)
      AND NOT EXISTS (SELECT 1 FROM tblUsersItemsRatings r WHERE r.user_id = h.user_id AND r.item_id = i.id AND r.category_id IS NULL AND r.deleted IS NULL)
) x
WHERE x.initialSent IS NULL
   OR (x.reminderSent = 0 AND ifnull(x.ratingReminderWeeks, 0) > 0 AND julianday(x.initialSent) + 7 * x.ratingReminderWeeks <= julianday(getdate()))
ORDER BY x.user_id, x.title;
