-- sp_CreateModuleItemTempVersion @id, @module_id, @item_id, @hidden, @manualStart, @availableFrom, @availableTo,
-- @showInAppointments, @sortOrder, @isPrecondition, @dependsOnPreconditions, @isOptional, @version (in/out): adds the
-- item to the temporary version of the module's items (@version below 1: starts a new one, dropping older temporary
-- rows); @version receives the version. sp_CommitVersion puts the temporary set in place of the current one.
DELETE FROM tblModuleItems WHERE module_id = @module_id AND isTempVersion = 1 AND ifnull(@version, 0) < 1;
SELECT CASE WHEN ifnull(@version, 0) < 1
            THEN ifnull((SELECT MAX(version) FROM tblModuleItems WHERE module_id = @module_id), 0) + 1
            ELSE @version END AS [@version];

INSERT INTO tblModuleItems (id, module_id, item_id, itemType_id, version, isTempVersion, itemVersion, hidden, manualStart,
    availableFrom, availableTo, showInAppointments, sortOrder, isPrecondition, dependsOnPreconditions, isOptional)
SELECT lower(ifnull(nullif(@id, '00000000-0000-0000-0000-000000000000'), newid())), @module_id, @item_id, i.itemType_id,
       @version, 1, i.version, ifnull(@hidden, 0), ifnull(@manualStart, 0), @availableFrom, @availableTo,
       ifnull(@showInAppointments, 0), ifnull(@sortOrder, 0), ifnull(@isPrecondition, 0),
       ifnull(@dependsOnPreconditions, 0), ifnull(@isOptional, 0)
FROM (SELECT @item_id AS id) x
LEFT JOIN vItemsCurrent i ON i.id = x.id;

SELECT 0 AS [@RETURN_VALUE];
