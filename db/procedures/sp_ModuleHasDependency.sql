-- sp_ModuleHasDependency @module_id: 1 if items of the module are preconditions or depend on preconditions in it.
SELECT CAST(EXISTS (SELECT 1 FROM tblModuleItems
                    WHERE module_id = @module_id AND isTempVersion = 0
                      AND (isPrecondition <> 0 OR dependsOnPreconditions <> 0)) AS bit) AS hasDependency;
