-- sp_GetMailTemplateOUVariantForUser @user_id, @codekey: the organisation unit variant of the template that applies to one of the organisation units of the user, else the template itself, of the user’s mandator
SELECT t.* FROM vMailTemplates t
JOIN tableUsers u ON u.intUserCn = @user_id AND u.mandator_id = t.mandator_id
WHERE t.codekey = @codekey
   OR (t.parentCodekey = @codekey AND EXISTS (SELECT 1 FROM tblMailTemplateVariantOrgUnits v JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = v.organisationUnit_id
       WHERE v.variant_id = t.variant_id AND uo.user_id = @user_id))
ORDER BY CASE WHEN t.parentCodekey = @codekey THEN 0 ELSE 1 END
LIMIT 1;
