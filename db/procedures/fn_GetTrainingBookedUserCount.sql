-- fn_GetTrainingBookedUserCount(@mandator_id, @organisationUnit_ids, @training_id): how many users hold a seat of an event (booked, invited, confirmed,
-- present, participated); with @mandator_id only users of that mandator, with @organisationUnit_ids only those booked on a seat of these units
SELECT COUNT(*) FROM vUserTrainingLastStatus s JOIN tableUsers u ON u.intUserCn = s.user_id
WHERE s.training_id = @training_id
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
    AND (NOT EXISTS (SELECT 1 FROM @organisationUnit_ids) OR s.organisationUnit_id IN (SELECT id FROM @organisationUnit_ids))
