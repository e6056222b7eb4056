-- sp_DeleteTrainerPhysical @id, @userId, @current_user_id, @trainerTeamsLinkFeatureEnabled: deletes the trainer @id (or the internal trainer of the user @userId) with what hangs on it: its places in events (the events are marked changed by @current_user_id), its overnight stays;
-- feedbacks about it are kept without it. With @trainerTeamsLinkFeatureEnabled the events to come whose link is the trainer's teams link lose that link.
DROP TABLE IF EXISTS temp.trainersToDelete;
CREATE TEMP TABLE trainersToDelete AS
SELECT id, teamsLink FROM tblTrainers WHERE (@id IS NOT NULL AND id = @id) OR (@id IS NULL AND @userId IS NOT NULL AND user_id = @userId);

UPDATE tblTrainings SET externalLink = NULL
WHERE ifnull(@trainerTeamsLinkFeatureEnabled, 0) = 1 AND startDate > getdate()
    AND EXISTS (SELECT 1 FROM tblTrainingsTrainers x JOIN temp.trainersToDelete d ON d.id = x.trainer_id WHERE x.training_id = tblTrainings.id AND d.teamsLink = tblTrainings.externalLink);
UPDATE tblTrainings SET changed = getdate(), changedBy_user_id = @current_user_id
WHERE id IN (SELECT x.training_id FROM tblTrainingsTrainers x JOIN temp.trainersToDelete d ON d.id = x.trainer_id);
DELETE FROM tblTrainingsTrainers WHERE trainer_id IN (SELECT id FROM temp.trainersToDelete);
DELETE FROM tblTrainingHostNightDates WHERE trainer_id IN (SELECT id FROM temp.trainersToDelete);
UPDATE tblTrainingFeedback SET trainer_id = NULL WHERE trainer_id IN (SELECT id FROM temp.trainersToDelete);
DELETE FROM tblTrainers WHERE id IN (SELECT id FROM temp.trainersToDelete);

DROP TABLE temp.trainersToDelete;
