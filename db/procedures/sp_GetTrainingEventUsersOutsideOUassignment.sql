-- sp_GetTrainingEventUsersOutsideOUassignment @mandator_id, @training_id: the users of a mandator who hold a seat of an event (booked, invited,
-- confirmed) on an organisation unit they are not assigned to (the seat's unit is neither one of theirs nor above one of theirs), or on none
SELECT s.user_id, u.descUserCn AS logon, u.firstname, u.lastname, s.statusCode, s.organisationUnit_id, ou.title AS organisationUnitTitle
FROM vUserTrainingLastStatus s JOIN v_Users u ON u.intUserCn = s.user_id
LEFT JOIN tblOrganisationUnits ou ON ou.id = s.organisationUnit_id
WHERE s.training_id = @training_id AND u.mandator_id = @mandator_id
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')
    AND (s.organisationUnit_id IS NULL OR s.organisationUnit_id NOT IN (
        WITH RECURSIVE above(id) AS (SELECT uo.organisationunit_id FROM tblUsersOrganisationUnits uo WHERE uo.user_id = s.user_id
            UNION SELECT p.parent_id FROM tblOrganisationUnits p JOIN above a ON p.id = a.id WHERE p.parent_id IS NOT NULL)
        SELECT id FROM above))
ORDER BY u.lastname, u.firstname;
