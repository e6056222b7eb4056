-- fn_GetOUnotAssigned(@mandator_id): the id of the mandator's organisation unit of the users not assigned (nodeType 100).
SELECT id FROM tblOrganisationUnits WHERE mandator_id = @mandator_id AND nodeType = 100 AND deleted = 0
