-- sp_GetOnlineUsers @mandator_id, @searchPattern, @onlyOnline, @eduOffer_id: the users (not deleted, no technical users)
-- of the mandator whose login, first or last name contains @searchPattern (any when NULL or ''), only those logged on
-- now when @onlyOnline is 1, only those in a target group of the education offer @eduOffer_id when given: user_id,
-- descUserCn, firstname, lastname, email, isOnline (1 with a session that is not ended), loginDate and lastActivity
-- of the latest open session; online users first, then by name.
SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname, c.email,
    CAST(s.loginDate IS NOT NULL AS bit) AS isOnline, s.loginDate, s.lastActivity
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblUserSessions s ON s.id = (SELECT x.id FROM tblUserSessions x WHERE x.user_id = u.intUserCn AND x.logoutDate IS NULL
                                       ORDER BY x.loginDate DESC LIMIT 1)
WHERE u.mandator_id = @mandator_id AND u.deleted = 0 AND u.userType IS NULL
  AND (ifnull(@searchPattern, '') = '' OR u.descUserCn LIKE '%' || @searchPattern || '%'
       OR u.firstname LIKE '%' || @searchPattern || '%' OR u.lastname LIKE '%' || @searchPattern || '%')
  AND (ifnull(@onlyOnline, 0) = 0 OR s.id IS NOT NULL)
  AND (@eduOffer_id IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = utg.targetGroup_id
                  WHERE utg.UserCn = u.intUserCn AND et.eduOffer_id = @eduOffer_id))
ORDER BY s.id IS NULL, u.lastname, u.firstname, u.descUserCn;
