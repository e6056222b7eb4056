-- sp_GetUserHasExchanger @user_id: 1 when an active exchanger serves the user: one of a qualification assigned to a
-- target group of the user; else 0 (one value).
SELECT CAST(CASE WHEN EXISTS (
    SELECT 1 FROM tblUsersTargetGroups utg
    JOIN tblQualificationsTargetGroups qtg ON qtg.targetGroup_id = utg.targetGroup_id
    JOIN tblQualificationsExchangers qe ON qe.qualification_id = qtg.qualification_id
    WHERE utg.UserCn = @user_id AND qe.isActive = 1) THEN 1 ELSE 0 END AS int) AS hasExchanger;
