-- sp_GetAllowedCertificationTypes @mandator_id: the certification types (ids of tblCertificationTypes) the mandator works
-- with (fn_GetAllowedCertificationTypes)
SELECT id FROM fn_GetAllowedCertificationTypes(@mandator_id) ORDER BY id;
