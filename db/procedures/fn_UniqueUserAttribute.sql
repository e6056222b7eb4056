-- fn_UniqueUserAttribute(@mandator_id, @user_id, @userAttribute, @attributeValue): 0 when no other user of the mandator
-- (than @user_id) has the value in the attribute employeeId, registernumber or ssoId, else -1.
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM tableUsers u
    WHERE u.mandator_id = @mandator_id AND u.deleted = 0 AND u.intUserCn <> ifnull(@user_id, -1)
      AND CASE @userAttribute WHEN 'employeeId' THEN u.employeeId WHEN 'registernumber' THEN u.registernumber
                              WHEN 'ssoId' THEN u.sso_id END = @attributeValue) THEN -1 ELSE 0 END
