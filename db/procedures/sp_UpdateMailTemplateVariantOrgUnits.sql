-- sp_UpdateMailTemplateVariantOrgUnits @variant_id, @orgUnitIdList typeGuidList: assigns exactly these organisation units to the organisation unit variant
DELETE FROM tblMailTemplateVariantOrgUnits WHERE variant_id = @variant_id;
INSERT INTO tblMailTemplateVariantOrgUnits (variant_id, organisationUnit_id) SELECT DISTINCT @variant_id, id FROM @orgUnitIdList;
