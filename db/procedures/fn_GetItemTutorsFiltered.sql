-- fn_GetItemTutorsFiltered(@item_id, @mandator_id, @requestingUserId, @requestingUserCanSeeAllOus, @pattern1, @pattern2, @login, @division): the tutors (user_id, sortOrder) of the item (of any item when @item_id is NULL) who are users of the mandator (not deleted) that the requesting user may see (all with @requestingUserCanSeeAllOus, else those of the organisation units he manages or is delegate of and the units below them) and whose name matches the patterns, login @login and division @division (parts of them)
WITH RECURSIVE visible(id) AS (
    SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @requestingUserId AND position > 0
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN visible v ON ou.parent_id = v.id
)
SELECT t.user_id, MIN(t.sortOrder) AS sortOrder
FROM tblItemTutors t
JOIN v_Users u ON u.intUserCn = t.user_id AND u.mandator_id = @mandator_id
WHERE (@item_id IS NULL OR t.item_id = @item_id)
  AND (ifnull(@requestingUserCanSeeAllOus, 0) = 1
       OR t.user_id IN (SELECT user_id FROM tblUsersOrganisationUnits WHERE organisationunit_id IN (SELECT id FROM visible)))
  AND (ifnull(@pattern1, '') IN ('', '%') OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1
       OR u.firstname LIKE ifnull(@pattern2, @pattern1) OR u.lastname LIKE ifnull(@pattern2, @pattern1))
  AND (@login IS NULL OR u.descUserCn LIKE '%' || @login || '%')
  AND (@division IS NULL OR u.division LIKE '%' || @division || '%')
GROUP BY t.user_id
