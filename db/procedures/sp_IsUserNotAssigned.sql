-- sp_IsUserNotAssigned @user_id, @isNotAssigned OUTPUT: whether the user is in no organisation unit (none that is not
-- deleted, other than the node of the users not assigned, nodeType 100).
SELECT CAST(NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo
                        JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 0 AND ou.nodeType <> 100
                        WHERE uo.user_id = @user_id) AS bit) AS [@isNotAssigned];
