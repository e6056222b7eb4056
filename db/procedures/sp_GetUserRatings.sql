-- sp_GetUserRatings @user_id, @option, @mandator_id, @ratingAvailabilityWeeks: the rateable items (of the mandator when given, of all with trainings of several mandators) the user has finished (latest status passed or failed) with the date of that status, whether he rated them (overall) and whether the item is deleted; @option 0 all, 1 the rated, 2 the not rated; with @ratingAvailabilityWeeks an item not rated is listed only for that many weeks after its status (the rating can no longer be given)
SELECT i.id AS item_id, i.title, i.titleForLearners AS titleForLearner, i.itemType_id, h.startDate AS lastStatus,
    CAST(r.id IS NOT NULL AS int) AS hasRating, CAST(i.deleted IS NOT NULL AS int) AS isDeleted
FROM vUserItemLastStatus h
JOIN vItemsCurrent i ON i.id = h.item_id AND i.isRateable = 1
LEFT JOIN tblUsersItemsRatings r ON r.user_id = h.user_id AND r.item_id = i.id AND r.category_id IS NULL AND r.deleted IS NULL
WHERE h.user_id = @user_id AND h.status IN (2, 3)
  AND (@mandator_id IS NULL OR i.mandator_id = @mandator_id)
  AND (ifnull(@option, 0) = 0 OR (@option = 1 AND r.id IS NOT NULL) OR (@option = 2 AND r.id IS NULL))
  AND (r.id IS NOT NULL OR ifnull(@ratingAvailabilityWeeks, 0) <= 0 OR julianday(h.startDate) + 7 * @ratingAvailabilityWeeks >= julianday(getdate()))
ORDER BY h.startDate DESC;
