-- sp_GetSelfRegistrationLink @selfRegistrationLink_id, @mandator_id: the self-registration link @selfRegistrationLink_id,
-- or without it the global link of the mandator; deleted links are not found.
SELECT l.id, l.mandator_id, l.isGlobal, l.isAnonymousLoginAllowed, l.title, l.description, l.isActive, l.requirePassword,
    l.password, l.requireIPRange, l.ipRange, l.requirePrivacyConfirm, l.requireDataConfirm, l.requireLicenseAndTermsConfirm,
    l.activationType, l.created, l.modified
FROM tblSelfRegistrationLinks l
WHERE l.deleted = 0
  AND (CASE WHEN @selfRegistrationLink_id IS NULL THEN l.isGlobal = 1 AND l.mandator_id = @mandator_id
            ELSE l.id = @selfRegistrationLink_id AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id) END);
