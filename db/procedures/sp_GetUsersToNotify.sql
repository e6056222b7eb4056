-- sp_GetUsersToNotify @includeAdmins, @mandator_id, @includeTGMs, @user_id, @moduleItem_id, @includeTrainers, @training_id, @includeByOrgaRole: who is notified of a user's training action, as mail recipients with their business mail address and the reason: the administrators of the mandator (@includeAdmins), the managers of the user's target groups (without a user: of the target groups whose members the module item is assigned to; @includeTGMs), the users holding an organisation role for the user (@includeByOrgaRole), all of the mandator, and the trainers of the training (their user's business mail address, else the trainer's own; @includeTrainers)
WITH notify (user_id, reason) AS (
    SELECT u.intUserCn, 'Administrator' FROM v_Users u WHERE @includeAdmins = 1 AND u.securityId = 90
    UNION
    SELECT m.user_id, 'TargetGroupManager' FROM tblTargetGroupManagers m
    WHERE @includeTGMs = 1
      AND ((@user_id IS NOT NULL AND m.targetGroup_id IN (SELECT targetGroup_id FROM tblUsersTargetGroups WHERE UserCn = @user_id))
        OR (@user_id IS NULL AND m.targetGroup_id IN (SELECT ut.targetGroup_id FROM tblUsersTargetGroups ut
            JOIN tblUserItemAssignments a ON a.user_id = ut.UserCn WHERE a.item_id = @moduleItem_id)))
    UNION
    SELECT r.user_id, 'OrganisationRole' FROM tblUsersOrganisationRoles r WHERE @includeByOrgaRole = 1 AND r.for_user_id = @user_id
)
SELECT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, n.reason
FROM notify n
JOIN v_Users u ON u.intUserCn = n.user_id AND u.mandator_id = @mandator_id AND u.blocked = 0
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
UNION ALL
SELECT t.user_id, u.descUserCn, ifnull(u.firstname, t.firstName), ifnull(u.lastname, t.lastName), ifnull(c.email, t.email), u.gender, u.language_id, 'Trainer'
FROM tblTrainingsTrainers tt
JOIN tblTrainers t ON t.id = tt.trainer_id AND t.isDeleted = 0
LEFT JOIN v_Users u ON u.intUserCn = t.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE @includeTrainers = 1 AND tt.training_id = @training_id
ORDER BY 8, 2;
