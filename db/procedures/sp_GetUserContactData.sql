-- sp_GetUserContactData @user_id, @contactType: the user's address of that type (1 business, 2 private).
SELECT street, number, zipCode, town, country, phone, mobile, email
FROM tblUsersContacts
WHERE user_id = @user_id AND contactType_id = @contactType;
