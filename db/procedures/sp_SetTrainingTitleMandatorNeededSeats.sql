-- sp_SetTrainingTitleMandatorNeededSeats @trainingTitle_id, @mandator_id, @notes, @neededSeats1 .. @neededSeats6: the seats a mandator needs of a title (up to 6 tranches)
INSERT OR IGNORE INTO tblTrainingTitlesMandators (trainingTitle_id, mandator_id) VALUES (@trainingTitle_id, @mandator_id);
UPDATE tblTrainingTitlesMandators SET notes = @notes, neededSeats1 = @neededSeats1, neededSeats2 = @neededSeats2, neededSeats3 = @neededSeats3,
    neededSeats4 = @neededSeats4, neededSeats5 = @neededSeats5, neededSeats6 = @neededSeats6
WHERE trainingTitle_id = @trainingTitle_id AND mandator_id = @mandator_id;
