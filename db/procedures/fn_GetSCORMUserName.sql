-- fn_GetSCORMUserName(@user_id): the user's name as SCORM's cmi.core.student_name gives it: "lastname, firstname"
SELECT trim(ifnull(lastname, '') || CASE WHEN ifnull(firstname, '') = '' THEN '' ELSE ', ' || firstname END) FROM v_Users WHERE intUserCn = @user_id;
