-- sp_SaveUserContactData @user_id, @mandator_id, @contactType, @street, @number, @zipCode, @town, @country, @phone,
-- @mobile, @email, @current_user_id: stores the user's address of that type (1 business, 2 private). Return status 0;
-- 1 when the user is not one of the mandator.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id AND mandator_id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

INSERT INTO tblUsersContacts (user_id, contactType_id, street, number, zipCode, town, country, phone, mobile, email, modified, modifiedBy)
SELECT @user_id, @contactType, @street, @number, @zipCode, @town, @country, @phone, @mobile, @email, getdate(), @current_user_id
WHERE @RETURN_VALUE = 0
ON CONFLICT (user_id, contactType_id) DO UPDATE SET
    street = excluded.street, number = excluded.number, zipCode = excluded.zipCode, town = excluded.town,
    country = excluded.country, phone = excluded.phone, mobile = excluded.mobile, email = excluded.email,
    modified = excluded.modified, modifiedBy = excluded.modifiedBy;
