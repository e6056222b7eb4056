-- sp_CreateModuleTempVersion @id, @mandator_id, the module's columns, @version (in/out): writes a temporary version of
-- the module (committed by sp_CommitVersion); @version receives it.
SELECT ifnull((SELECT MAX(version) FROM tblModules WHERE id = @id), 0) + 1 AS [@version];

INSERT INTO tblModules (id, version, isTempVersion, mandator_id, timeRestrictionType, availableFromWeeks, availableToWeeks,
    availableFrom, availableTo, scoringMode, sortOrder, addItemScoreToModuleScore, participants, courseUnits, trainers,
    isCurriculum, target, showInAppointments, notificationEnabled, notificationStartWeeks, notificationEndWeeks,
    repeatNotificationInWeeks, availabilityNotificationEnabled, countAllTrainingTitlesForStatus, viewMode,
    learningPathBackgroundType, chat_id)
VALUES (@id, @version, 1, @mandator_id, ifnull(@timeRestrictionType, 0), @availableFromWeeks, @availableToWeeks,
    @availableFrom, @availableTo, @scoringMode, ifnull(@sortOrder, 0), ifnull(@addItemScoreToModuleScore, 0),
    @participants, @courseUnits, @trainers, ifnull(@isCurriculum, 0), @target, ifnull(@showInAppointments, 0),
    ifnull(@notificationEnabled, 0), @notificationStartWeeks, @notificationEndWeeks, @repeatNotificationInWeeks,
    ifnull(@availabilityNotificationEnabled, 0), ifnull(@countAllTrainingTitlesForStatus, 0), ifnull(@viewMode, 0),
    ifnull(@learningPathBackgroundType, 0), @chat_id);

SELECT 0 AS [@RETURN_VALUE];
