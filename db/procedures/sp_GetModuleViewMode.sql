-- sp_GetModuleViewMode @module_id: how the current version of the module is shown to learners (viewMode).
SELECT m.viewMode
FROM tblModules m
WHERE m.id = @module_id AND m.isTempVersion = 0
  AND m.version = (SELECT MAX(x.version) FROM tblModules x WHERE x.id = m.id AND x.isTempVersion = 0);
