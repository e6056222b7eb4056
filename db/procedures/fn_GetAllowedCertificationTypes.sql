-- fn_GetAllowedCertificationTypes(@mandator_id): the certification types (ids of tblCertificationTypes) the mandator works
-- with: those its setting Items.AllowedCertificationTypes lists (comma separated), else those of the default mandator,
-- else all of them
SELECT c.id
FROM tblCertificationTypes c
JOIN (SELECT replace(fn_GetMandatorSetting(@mandator_id, 'Items.AllowedCertificationTypes'), ' ', '') AS allowed) a
WHERE a.allowed IS NULL OR ',' || a.allowed || ',' LIKE '%,' || c.id || ',%'
