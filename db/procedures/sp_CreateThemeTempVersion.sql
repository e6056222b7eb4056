-- sp_CreateThemeTempVersion @id, @mandator_id, the theme's columns, @version (in/out): writes a temporary version of
-- the theme (committed by sp_CommitVersion); @version receives it.
SELECT ifnull((SELECT MAX(version) FROM tblThemes WHERE id = @id), 0) + 1 AS [@version];

INSERT INTO tblThemes (id, version, isTempVersion, mandator_id, url, published, importedDate, displayInEducationOffer_old,
    isExercise, themeViewerOptions, themeVersion, keepScormDataDays, calcStatusIncludeCompleted,
    calcStatusIncludeExercises, calcStatusIncludeExams, calcStatusUseBestValues, statusThreshold, manifest_id, player_id,
    importPath, importedBy_user_id, targetDevice, learningObjective, learningDuration, themeWidth, themeHeight,
    doPseudonymiseScormData, updateNotificationMailsending, updateNotificationText, childCount)
VALUES (@id, @version, 1, @mandator_id, @url, ifnull(@published, 0),
    CASE WHEN @importedDate IS NULL OR @importedDate < '1900' THEN getdate() ELSE @importedDate END,
    ifnull(@displayInEducationOffer_old, 0), ifnull(@isExercise, 0), ifnull(@themeViewerOptions, 0), @themeVersion,
    @keepScormDataDays, ifnull(@calcStatusIncludeCompleted, 0), ifnull(@calcStatusIncludeExercises, 0),
    ifnull(@calcStatusIncludeExams, 0), ifnull(@calcStatusUseBestValues, 0), @statusThreshold, @manifest_id, @player_id,
    @importPath, @importedBy_user_id, ifnull(@targetDevice, 0), @learningObjective, @learningDuration, @themeWidth,
    @themeHeight, ifnull(@doPseudonymiseScormData, 0), @updateNotificationMailsending, @updateNotificationText,
    ifnull((SELECT childCount FROM tblThemes WHERE id = @id AND version = @version - 1), 0));

SELECT 0 AS [@RETURN_VALUE];
