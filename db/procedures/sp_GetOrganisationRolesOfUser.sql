-- sp_GetOrganisationRolesOfUser @mandator_id, @notifyType, @user_id: the organisation roles of the mandator (those with
-- that notifyType; all when 0), user_id set where the user holds the role (for all users, not for one only).
SELECT o.id, o.title, o.notifyType,
    (SELECT uo.user_id FROM tblUsersOrganisationRoles uo
     WHERE uo.organisationRole_id = o.id AND uo.user_id = @user_id AND uo.for_user_id IS NULL) AS user_id
FROM tblOrganisationRoles o
WHERE o.mandator_id = @mandator_id AND (ifnull(@notifyType, 0) = 0 OR o.notifyType = @notifyType)
ORDER BY o.title;

SELECT 0 AS [@RETURN_VALUE];
