-- sp_UserImport @vchLogon, @vchPassword, @vchFirstName, @vchLastName, @vchTitle, @vchDivision, @vchPostalCode, @vchOffice,
-- @vchLanguage, @vchRole, @vchCompanyAD, @uidMandantId, @idForUser, @isBlocked, @nvchArea, @current_user_id, @birthday,
-- @gender, @employeeId, @registernumber, @ssoId, @region, @userStatus, @userStatusStart, @teamsLink, @instanceLink,
-- @newUserId OUTPUT, @viewDoorpage, @reset_importer_id, @isQualifiedTrainer:
-- creates the user, or changes the user @idForUser (else the user of the mandator with that logon). A value not given
-- (NULL) stays as it is; @vchPassword is the encrypted password; @vchLanguage an LCID or a three-letter Windows language
-- name; @vchRole a role name (new users without one are learners). @newUserId: the user's id.
-- Return status 0; 1 without logon or mandator; 2 when another user of the mandator has the logon.
SELECT coalesce(@idForUser,
    (SELECT intUserCn FROM tableUsers WHERE mandator_id = @uidMandantId AND descUserCn = @vchLogon AND deleted = 0)) AS [@user_id];

SELECT CASE
    WHEN ifnull(trim(@vchLogon), '') = '' OR @uidMandantId IS NULL THEN 1
    WHEN EXISTS (SELECT 1 FROM tableUsers WHERE mandator_id = @uidMandantId AND descUserCn = @vchLogon AND deleted = 0
                 AND intUserCn <> ifnull(@user_id, -1)) THEN 2
    ELSE 0 END AS [@RETURN_VALUE];

INSERT INTO tableUsers (descUserCn, mandator_id, securityId, viewDoorpage, created, createdBy)
SELECT @vchLogon, @uidMandantId, 10, ifnull(CAST(@viewDoorpage AS int), 0), getdate(), @current_user_id
WHERE @user_id IS NULL AND @RETURN_VALUE = 0;

SELECT CASE WHEN @user_id IS NULL AND @RETURN_VALUE = 0 THEN last_insert_rowid() ELSE @user_id END AS [@user_id];

UPDATE tableUsers SET
    descUserCn = @vchLogon,
    password = coalesce(@vchPassword, password),
    passwordChanged = CASE WHEN @vchPassword IS NULL THEN passwordChanged ELSE getdate() END,
    firstname = coalesce(@vchFirstName, firstname),
    lastname = coalesce(@vchLastName, lastname),
    title = coalesce(@vchTitle, title),
    division = coalesce(@vchDivision, division),
    postalCode = coalesce(@vchPostalCode, postalCode),
    office = coalesce(@vchOffice, office),
    language_id = coalesce(CASE WHEN @vchLanguage GLOB '[0-9]*' THEN CAST(@vchLanguage AS int)
                               ELSE (SELECT id FROM tblLanguages WHERE threeLetterName = @vchLanguage) END, language_id),
    securityId = coalesce((SELECT id FROM tblRoles WHERE name = @vchRole), securityId),
    companyAD = coalesce(@vchCompanyAD, companyAD),
    blocked = ifnull(@isBlocked, blocked),
    area = coalesce(@nvchArea, area),
    birthday = coalesce(@birthday, birthday),
    gender = coalesce(@gender, gender),
    employeeId = coalesce(@employeeId, employeeId),
    registernumber = coalesce(@registernumber, registernumber),
    sso_id = coalesce(@ssoId, sso_id),
    region = coalesce(@region, region),
    userStatus = coalesce(@userStatus, userStatus),
    userStatusStart = coalesce(@userStatusStart, userStatusStart),
    teamsLink = coalesce(@teamsLink, teamsLink),
    instanceLink = coalesce(@instanceLink, instanceLink),
    importer_id = CASE WHEN @reset_importer_id = 1 THEN NULL ELSE importer_id END,
    isQualifiedTrainer = ifnull(@isQualifiedTrainer, isQualifiedTrainer),
    modified = getdate(),
    modifiedBy = @current_user_id
WHERE intUserCn = @user_id AND @RETURN_VALUE = 0;

SELECT CASE WHEN @RETURN_VALUE = 0 THEN @user_id END AS [@newUserId];
