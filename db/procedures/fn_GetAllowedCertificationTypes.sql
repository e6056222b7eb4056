-- fn_GetAllowedCertificationTypes(@mandator_id): the certification types (ids of tblCertificationTypes) the mandator works
-- with: those its setting Items.AllowedCertificationTypes lists (comma separated), else those of the default mandator,
-- else all of them
SELECT c.id
FROM tblCertificationTypes c
WHERE ifnull((SELECT s.settingValue FROM tblMandatorSettings s WHERE s.mandator_id = @mandator_id AND s.settingKey = 'Items.AllowedCertificationTypes'),
             (SELECT s.settingValue FROM tblMandatorSettings s JOIN tableMandators d ON d.id = s.mandator_id
              WHERE d.name = 'default' AND s.settingKey = 'Items.AllowedCertificationTypes')) IS NULL
   OR ',' || replace(ifnull((SELECT s.settingValue FROM tblMandatorSettings s WHERE s.mandator_id = @mandator_id AND s.settingKey = 'Items.AllowedCertificationTypes'),
             (SELECT s.settingValue FROM tblMandatorSettings s JOIN tableMandators d ON d.id = s.mandator_id
              WHERE d.name = 'default' AND s.settingKey = 'Items.AllowedCertificationTypes')), ' ', '') || ',' LIKE '%,' || c.id || ',%'
