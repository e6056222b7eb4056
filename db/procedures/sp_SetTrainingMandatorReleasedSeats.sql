-- sp_SetTrainingMandatorReleasedSeats @training_id, @mandator_id, @releasedSeatCount: sets how many of a mandator's seats in an event are released for others: those of its root organisation unit (the unit with the mandator's id), as sp_SetTrainingOrgUnitReleasedSeats sets them
EXEC sp_SetTrainingOrgUnitReleasedSeats @training_id, @mandator_id, @releasedSeatCount
