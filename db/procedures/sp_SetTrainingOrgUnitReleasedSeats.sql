-- sp_SetTrainingOrgUnitReleasedSeats @training_id, @organisationUnit_id, @releasedSeatCount: sets how many of an organisation unit's seats in an event are released for others (a unit without seats there gets a row with none)
INSERT OR IGNORE INTO tblTrainingsOrgUnitSeats (training_id, organisationUnit_id, seatCount, releasedSeatCount)
SELECT @training_id, @organisationUnit_id, 0, 0 WHERE EXISTS (SELECT 1 FROM tblTrainings WHERE id = @training_id);
UPDATE tblTrainingsOrgUnitSeats SET releasedSeatCount = max(ifnull(@releasedSeatCount, 0), 0)
WHERE training_id = @training_id AND organisationUnit_id = @organisationUnit_id;
