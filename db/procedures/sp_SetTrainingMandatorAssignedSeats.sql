-- sp_SetTrainingMandatorAssignedSeats @training_id, @organisationUnit_id, @seatCount: sets the seats of an organisation unit in an event (0 or less: none)
DELETE FROM tblTrainingsOrgUnitSeats WHERE training_id = @training_id AND organisationUnit_id = @organisationUnit_id AND ifnull(@seatCount, 0) <= 0;
INSERT OR IGNORE INTO tblTrainingsOrgUnitSeats (training_id, organisationUnit_id, seatCount)
SELECT @training_id, @organisationUnit_id, @seatCount WHERE ifnull(@seatCount, 0) > 0;
UPDATE tblTrainingsOrgUnitSeats SET seatCount = @seatCount WHERE training_id = @training_id AND organisationUnit_id = @organisationUnit_id;
