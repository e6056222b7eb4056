-- sp_DeleteUserPhysical @intUser, @current_user_id: deletes the user (deleted or not) for good, with all that hangs on
-- him: target group and unit memberships, organisation roles, contact data, external ids, extended and GDV data,
-- history, password history, login sessions, tutorships, item assignments, bookings, statuses, scores, certificates,
-- training statuses, SCORM sessions and data, ratings, budgets, favourites, searches, ... (the action protocol stays);
-- an internal trainer record of his is marked deleted. Return status 0; 1 when there is no such user, 2 when
-- @current_user_id is the user himself (no one deletes himself).
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @intUser) THEN 1
    WHEN @intUser = @current_user_id THEN 2 ELSE 0 END AS [@RETURN_VALUE];

UPDATE tblTrainers SET user_id = NULL, isDeleted = 1, deleted = getdate() WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersTargetGroups WHERE UserCn = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersOrganisationRoles WHERE (user_id = @intUser OR for_user_id = @intUser) AND @RETURN_VALUE = 0;
DELETE FROM tblArchivedUsers WHERE (user_id = @intUser OR archivedUser_id = @intUser) AND @RETURN_VALUE = 0;
DELETE FROM tblSearchResults WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersContacts WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserExternalReferences WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersExtendedData WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserGDVAttributes WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersHistory WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersPasswordHistory WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserSessions WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTargetGroupManagers WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersOrganisationUnits WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblSelfRegistrationLinksUsers WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblSelfRegisteredUsers WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblItemTutors WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserItemAssignments WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserItemBookings WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblLearnerFavorites WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblSCORMSessionValues WHERE SessionID IN (SELECT SessionID FROM tblScormSessions WHERE UserID = @intUser) AND @RETURN_VALUE = 0;
DELETE FROM tblScormSessions WHERE UserID = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblSCORMData WHERE UserId = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblThemeSessionSCORMData WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblThemeSessions WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblSCORMPseudonyms WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTasTestSessions WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblStatusUserItemHistory WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblDocumentReadConfirmations WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblVideoPlaybackSegments WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserQualificationPeriods WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserItemScores WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserItemCertificate WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTasStatsTestSessions WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblLearningRecommendationsByTestSession WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblStatusUserItemOverride WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserTrainingStatus WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTrainingTitleUserReservations WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTrainingHostNightDates WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTrainingFeedback WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTrainingsContactPersons WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTrainingsHotelsUsers WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblTrainingEventCosts WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUserBudgets WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblUsersItemsRatings WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblAppointmentsUsers WHERE user_id = @intUser AND @RETURN_VALUE = 0;
DELETE FROM tblSearches WHERE user_id = @intUser AND @RETURN_VALUE = 0;

DELETE FROM tableUsers WHERE intUserCn = @intUser AND @RETURN_VALUE = 0;
