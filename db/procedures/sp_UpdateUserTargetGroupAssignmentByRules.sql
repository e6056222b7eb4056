-- sp_UpdateUserTargetGroupAssignmentByRules @mandator_id, @user_id: runs the mandator's enabled target group assignment
-- rules for the one user (after his data changed): he is assigned to the target groups the rules give him and, with the
-- option unAssignUsers, removed from those rules gave him before and give him no more
-- (sp_JobTargetGroupAssignmentRules).
EXEC sp_JobTargetGroupAssignmentRules @mandator_id, @user_id;
