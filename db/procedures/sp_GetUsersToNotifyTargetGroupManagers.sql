-- sp_GetUsersToNotifyTargetGroupManagers @reason, @mandator_id, @context_id, @user_id, @moduleItem_id: the managers of the target groups of the user (or, without a user, of the target groups the item or the context is assigned to through a module), with their business mail address, as mail recipients for that reason
SELECT DISTINCT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblTargetGroupManagers m
JOIN v_Users u ON u.intUserCn = m.user_id AND u.mandator_id = @mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.blocked = 0
  AND ((@user_id IS NOT NULL AND m.targetGroup_id IN (SELECT targetGroup_id FROM tblUsersTargetGroups WHERE UserCn = @user_id))
    OR (@user_id IS NULL AND m.targetGroup_id IN (SELECT tg.id FROM tblTargetGroups tg WHERE tg.mandator_id = @mandator_id
        AND ifnull(@moduleItem_id, @context_id) IS NOT NULL
        AND EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblUserItemAssignments a ON a.user_id = ut.UserCn
            WHERE ut.targetGroup_id = tg.id AND a.item_id = ifnull(@moduleItem_id, @context_id)))))
ORDER BY u.descUserCn;
