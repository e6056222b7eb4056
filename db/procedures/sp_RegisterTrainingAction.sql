-- sp_RegisterTrainingAction @user_id, @training_id, @actionCodeKey, @actionBy_user_id, @noCreditpoints, @educationTime, @reason, @expectations, @viteroSessionCode, @createdReason_id, @organisationUnit_id, @hybridParticipation: records a training action of a user; the user's status in the event follows from the action (BOOK: booked, WAIT: waiting, CANCEL: cancelled, ...): a booking or a waiting-list entry (BOOK, USER_SELF_BOOKING, WAIT, USER_PUT_SELF_TO_WAITINGLIST) assigns the event to the user directly (tblUserItemAssignments), as cancelling and leaving the waiting list expect; returns the action's Identifier
SELECT newid() AS [@identifier];
UPDATE tblUserTrainingStatus SET superseded = 1 WHERE user_id = @user_id AND training_id = @training_id;
INSERT INTO tblUserTrainingStatus (identifier, user_id, training_id, actionCodeKey, statusCode, actionTime, actionBy_user_id, reason,
    expectations, noCreditpoints, educationTime, viteroSessionCode, organisationUnit_id, hybridParticipation, createdReason_id)
SELECT @identifier, @user_id, @training_id, @actionCodeKey,
    CASE upper(@actionCodeKey)
        WHEN 'BOOK' THEN 'S30_BOOKED' WHEN 'USER_SELF_BOOKING' THEN 'S30_BOOKED' WHEN 'RESET' THEN 'S30_BOOKED'
        WHEN 'USER_RESET_CANCEL_STATUS' THEN 'S30_BOOKED' WHEN 'PARTICIPATED_CANCEL' THEN 'S30_BOOKED'
        WHEN 'WAIT' THEN 'S27_IS_WAITING' WHEN 'USER_PUT_SELF_TO_WAITINGLIST' THEN 'S27_IS_WAITING'
        WHEN 'CANCEL' THEN 'S60_CANCELLED' WHEN 'USER_CANCEL_SELF_BOOKING' THEN 'S60_CANCELLED'
        WHEN 'DELETE_FROM_WAITINGLIST' THEN 'S20_BOOKABLE' WHEN 'USER_DELETE_SELF_FROM_WAITINGLIST' THEN 'S20_BOOKABLE'
        WHEN 'INVITE' THEN 'S50_INVITED' WHEN 'INVITE_ACK' THEN 'S55_INVITATION_ACKNOWLEDGED' WHEN 'USER_CONFIRM_INVITATION' THEN 'S55_INVITATION_ACKNOWLEDGED'
        WHEN 'WAS_PRESENT' THEN 'S82_WAS_PRESENT' WHEN 'PARTICIPATED' THEN 'S90_PARTICIPATED'
        ELSE ifnull(last.statusCode, 'S20_BOOKABLE') END,
    getdate(), @actionBy_user_id, @reason, @expectations, ifnull(@noCreditpoints, 0), @educationTime, @viteroSessionCode,
    ifnull(@organisationUnit_id, last.organisationUnit_id), @hybridParticipation, @createdReason_id
FROM (SELECT 1) one LEFT JOIN vUserTrainingLastStatus last ON last.training_id = @training_id AND last.user_id = @user_id;
INSERT OR IGNORE INTO tblUserItemAssignments (user_id, item_id, assigned)
SELECT @user_id, @training_id, getdate() WHERE upper(@actionCodeKey) IN ('BOOK', 'USER_SELF_BOOKING', 'WAIT', 'USER_PUT_SELF_TO_WAITINGLIST');
SELECT identifier AS Identifier FROM tblUserTrainingStatus WHERE identifier = @identifier;
