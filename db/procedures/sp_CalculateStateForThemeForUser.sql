-- sp_CalculateStateForThemeForUser @user_id, @item_id, @createdReason_id: computes the user's status in the theme (tblStatusUserCourse) again from his status history: his latest status there, with the reason given; none when he has no status in the theme
DELETE FROM tblStatusUserCourse WHERE UserId = @user_id AND theme_id = @item_id;
INSERT INTO tblStatusUserCourse (UserId, theme_id, status, score, statusDate, createdReason_id)
SELECT h.user_id, h.item_id, h.status, h.score, h.startDate, @createdReason_id
FROM vUserItemLastStatus h
WHERE h.user_id = @user_id AND h.item_id = @item_id;
