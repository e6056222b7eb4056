-- sp_GetMailTemplateVariantOrgUnits @variant_id: the organisation units an organisation unit variant of a mail template applies to
SELECT organisationUnit_id FROM tblMailTemplateVariantOrgUnits WHERE variant_id = @variant_id ORDER BY organisationUnit_id;
