-- sp_ChangeSelfRegistrationLink @selfRegistrationLink_id, @mandator_id, @isGlobal, @isAnonymousLoginAllowed, @title,
-- @description, @isActive, @requirePassword, @password, @requireIPRange, @ipRange, @requirePrivacyConfirm,
-- @requireDataConfirm, @requireLicenseAndTermsConfirm, @activationType, @user_id: saves the self-registration link (a new
-- one when @selfRegistrationLink_id is NULL); a global link takes the place of the mandator's former global link.
-- Result: its id.
SELECT lower(ifnull(@selfRegistrationLink_id, newid())) AS [@selfRegistrationLink_id];

UPDATE tblSelfRegistrationLinks SET isGlobal = 0
WHERE @isGlobal = 1 AND mandator_id = @mandator_id AND id <> @selfRegistrationLink_id;

UPDATE tblSelfRegistrationLinks
SET isGlobal = @isGlobal, isAnonymousLoginAllowed = @isAnonymousLoginAllowed, title = @title, description = @description,
    isActive = @isActive, requirePassword = @requirePassword, password = @password, requireIPRange = @requireIPRange,
    ipRange = @ipRange, requirePrivacyConfirm = @requirePrivacyConfirm, requireDataConfirm = @requireDataConfirm,
    requireLicenseAndTermsConfirm = @requireLicenseAndTermsConfirm, activationType = @activationType,
    modified = getdate(), modifiedBy = @user_id
WHERE id = @selfRegistrationLink_id;

INSERT INTO tblSelfRegistrationLinks (id, mandator_id, isGlobal, isAnonymousLoginAllowed, title, description, isActive,
    requirePassword, password, requireIPRange, ipRange, requirePrivacyConfirm, requireDataConfirm,
    requireLicenseAndTermsConfirm, activationType, created, createdBy, modified, modifiedBy)
SELECT @selfRegistrationLink_id, @mandator_id, @isGlobal, @isAnonymousLoginAllowed, @title, @description, @isActive,
    @requirePassword, @password, @requireIPRange, @ipRange, @requirePrivacyConfirm, @requireDataConfirm,
    @requireLicenseAndTermsConfirm, @activationType, getdate(), @user_id, getdate(), @user_id
WHERE NOT EXISTS (SELECT 1 FROM tblSelfRegistrationLinks WHERE id = @selfRegistrationLink_id);

SELECT id FROM tblSelfRegistrationLinks WHERE id = @selfRegistrationLink_id;
