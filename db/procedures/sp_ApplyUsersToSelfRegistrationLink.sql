-- sp_ApplyUsersToSelfRegistrationLink @selfRegistrationLink_id, @user_id_list: the users to notify of registrations through
-- the link become those of the comma-separated id list (none when it is NULL).
DELETE FROM tblSelfRegistrationLinksUsers WHERE selfRegistrationLink_id = @selfRegistrationLink_id;

INSERT INTO tblSelfRegistrationLinksUsers (selfRegistrationLink_id, user_id)
SELECT lower(@selfRegistrationLink_id), u.intUserCn
FROM v_Users u
WHERE ',' || replace(ifnull(@user_id_list, ''), ' ', '') || ',' LIKE '%,' || u.intUserCn || ',%';

SELECT 0 AS [@RETURN_VALUE];
