-- sp_JobTargetGroupAssignmentRules @input_mandator_id, @user_id: runs the enabled target group assignment rules (of
-- that mandator, or of all; for the user @user_id only when it is given): each rule's SQL condition (QueryTree.GetSql)
-- is run over the users with their organisation units and custom attributes (vTargetGroupRuleUsers); a matching user
-- belongs to each target group of the rule whose title its conditions give (fixed titles and parts of the user's
-- fields, in order). With the mandator's options (tblTargetGroupAssignmentOptions; without a row: assign only): missing
-- target groups are created (createTargetGroups), the users are assigned (assignUsers, adding type 6 =
-- TargetGroupAssignment, rule_id: the rule), and users the rules assigned that no rule gives any more are removed
-- (unAssignUsers). A run for all users sets the rules' lastExecuted.
DROP TABLE IF EXISTS temp.ruleMatches;
CREATE TEMP TABLE ruleMatches (rule_id text, mandator_id text COLLATE NOCASE, user_id int, title text COLLATE NOCASE);

SELECT group_concat(
    'INSERT INTO temp.ruleMatches (rule_id, mandator_id, user_id, title) SELECT DISTINCT ' || quote(r.id) || ', '
    || quote(r.mandator_id) || ', intUserCn, '
    || ifnull((SELECT group_concat(part, ' || ') FROM (
           SELECT CASE WHEN ifnull(c.title, '') <> '' THEN quote(c.title)
                       WHEN c.fieldStart IS NULL THEN 'ifnull(CAST(' || c.fieldName || ' AS text), '''')'
                       ELSE 'substr(ifnull(CAST(' || c.fieldName || ' AS text), ''''), ' || c.fieldStart
                            || CASE WHEN c.fieldEnd IS NULL THEN '' ELSE ', ' || (c.fieldEnd - c.fieldStart + 1) END || ')' END AS part
           FROM tblTargetGroupAssignmentTargetGroupConditions c WHERE c.group_id = g.id ORDER BY c.sortOrder)), '''''')
    || ' FROM vTargetGroupRuleUsers WHERE mandator_id = ' || quote(r.mandator_id)
    || ' AND (@user_id IS NULL OR intUserCn = @user_id) AND ' || r.sqlQuery || ';', ' ') AS [@sql]
FROM tblTargetGroupAssignmentRules r
JOIN tblTargetGroupAssignmentTargetGroups g ON g.rule_id = r.id
WHERE r.isEnabled = 1 AND ifnull(r.sqlQuery, '') <> '' AND (@input_mandator_id IS NULL OR r.mandator_id = @input_mandator_id);

EXEC (@sql);

DELETE FROM temp.ruleMatches WHERE ifnull(title, '') = '';

INSERT INTO tblTargetGroups (title, mandator_id, versioning_id, version, description, created, modified)
SELECT t.title, t.mandator_id, lower(newid()), 1, 'created by a target group assignment rule', getdate(), getdate()
FROM (SELECT DISTINCT m.title, lower(m.mandator_id) AS mandator_id FROM temp.ruleMatches m
      JOIN tblTargetGroupAssignmentOptions o ON o.mandator_id = m.mandator_id AND o.createTargetGroups = 1
      WHERE NOT EXISTS (SELECT 1 FROM tblTargetGroups tg WHERE tg.mandator_id = m.mandator_id AND tg.title = m.title)) t;

INSERT INTO tblUsersTargetGroups (UserCn, targetGroup_id, addingType, addingExecutedBy, rule_id)
SELECT m.user_id, tg.id, 6, NULL, MIN(m.rule_id)
FROM temp.ruleMatches m
JOIN tblTargetGroups tg ON tg.mandator_id = m.mandator_id AND tg.title = m.title
WHERE ifnull((SELECT o.assignUsers FROM tblTargetGroupAssignmentOptions o WHERE o.mandator_id = m.mandator_id), 1) = 1
  AND NOT EXISTS (SELECT 1 FROM tblUsersTargetGroups x WHERE x.UserCn = m.user_id AND x.targetGroup_id = tg.id)
GROUP BY m.user_id, tg.id;

DELETE FROM tblUsersTargetGroups
WHERE addingType = 6 AND (@user_id IS NULL OR UserCn = @user_id)
  AND targetGroup_id IN (SELECT tg.id FROM tblTargetGroups tg JOIN tblTargetGroupAssignmentOptions o ON o.mandator_id = tg.mandator_id
                         WHERE o.unAssignUsers = 1 AND (@input_mandator_id IS NULL OR tg.mandator_id = @input_mandator_id))
  AND NOT EXISTS (SELECT 1 FROM temp.ruleMatches m JOIN tblTargetGroups tg ON tg.mandator_id = m.mandator_id AND tg.title = m.title
                  WHERE m.user_id = tblUsersTargetGroups.UserCn AND tg.id = tblUsersTargetGroups.targetGroup_id);

UPDATE tblTargetGroupAssignmentRules SET lastExecuted = getdate()
WHERE isEnabled = 1 AND (@input_mandator_id IS NULL OR mandator_id = @input_mandator_id) AND @user_id IS NULL;

DROP TABLE temp.ruleMatches;

SELECT 0 AS [@RETURN_VALUE];
