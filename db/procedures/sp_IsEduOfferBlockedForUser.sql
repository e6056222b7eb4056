-- sp_IsEduOfferBlockedForUser @eduOffer_id, @user_id: 1 if the user can not open the education offer: it is deleted or
-- not available for learners.
SELECT CASE WHEN EXISTS (SELECT 1 FROM vItemsCurrent WHERE id = @eduOffer_id AND deleted IS NULL AND isAvailableForLearners = 1)
             AND EXISTS (SELECT 1 FROM v_Users WHERE intUserCn = @user_id) THEN 0 ELSE 1 END AS isBlocked;
