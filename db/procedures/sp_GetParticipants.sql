-- sp_GetParticipants @mandator_id, @eduoffer_id, @sortColumnName, @isAscending, @onlineFilter, @firstname, @lastname, @pageIndex, @recordsPerPage: a page
-- (@pageIndex from 0) of the participants of an education offer: the users of the mandator in its target groups (user_id, fullName, eMail, isOnline);
-- online: the user has a login session that is not ended (as sp_IsUserOnline); @onlineFilter 1 / 0: only online / offline users (NULL: all); @firstname / @lastname:
-- patterns of the name (LIKE; NULL: all); sorted by @sortColumnName ('fullName', 'eMail', 'isOnline'; else last name), @isAscending 0: descending
SELECT p.user_id, p.fullName, p.eMail, p.isOnline
FROM (SELECT u.intUserCn AS user_id, trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS fullName, u.firstname, u.lastname, c.email AS eMail,
        CAST(EXISTS (SELECT 1 FROM tblUserSessions s WHERE s.user_id = u.intUserCn AND s.logoutDate IS NULL) AS int) AS isOnline
    FROM v_Users u LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
    WHERE u.mandator_id = @mandator_id AND u.blocked = 0
        AND EXISTS (SELECT 1 FROM tblEduOfferTargetGroups et JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = et.targetGroup_id
            WHERE et.eduOffer_id = @eduoffer_id AND ut.UserCn = u.intUserCn)) p
WHERE (@onlineFilter IS NULL OR p.isOnline = @onlineFilter)
    AND (@firstname IS NULL OR p.firstname LIKE @firstname OR p.lastname LIKE @firstname)
    AND (@lastname IS NULL OR p.lastname LIKE @lastname OR p.firstname LIKE @lastname)
ORDER BY CASE WHEN ifnull(@isAscending, 1) = 1 THEN CASE lower(@sortColumnName) WHEN 'fullname' THEN p.fullName WHEN 'email' THEN p.eMail
        WHEN 'isonline' THEN p.isOnline ELSE p.lastname END END ASC,
    CASE WHEN @isAscending = 0 THEN CASE lower(@sortColumnName) WHEN 'fullname' THEN p.fullName WHEN 'email' THEN p.eMail
        WHEN 'isonline' THEN p.isOnline ELSE p.lastname END END DESC,
    p.lastname, p.firstname
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);
