-- sp_ApplyItemToModule @module_id, @item_id, @itemType_id, @forceCompletion, @isMandatory, @expirationDate,
-- @beginDate, @hasExamBeginDate, @sortOrder, @isStartOfModule, @isEndOfModule, @hasElearning: puts the item into the
-- module at that position (changes its settings if it is in it already).
UPDATE tblModuleItems
SET itemType_id = @itemType_id, forceCompletion = ifnull(@forceCompletion, 0), isMandatory = ifnull(@isMandatory, 0),
    expirationDate = @expirationDate, beginDate = @beginDate, hasExamBeginDate = ifnull(@hasExamBeginDate, 0),
    sortOrder = @sortOrder, isStartOfModule = ifnull(@isStartOfModule, 0), isEndOfModule = ifnull(@isEndOfModule, 0),
    hasElearning = ifnull(@hasElearning, 0)
WHERE module_id = @module_id AND item_id = @item_id AND isTempVersion = 0;

INSERT INTO tblModuleItems (id, module_id, item_id, itemType_id, version, isTempVersion, itemVersion, forceCompletion,
    isMandatory, expirationDate, beginDate, hasExamBeginDate, sortOrder, isStartOfModule, isEndOfModule, hasElearning)
SELECT lower(newid()), @module_id, @item_id, @itemType_id,
    ifnull((SELECT MAX(version) FROM tblModuleItems WHERE module_id = @module_id AND isTempVersion = 0), 1), 0,
    (SELECT MAX(version) FROM tblItems WHERE id = @item_id AND isTempVersion = 0),
    ifnull(@forceCompletion, 0), ifnull(@isMandatory, 0), @expirationDate, @beginDate, ifnull(@hasExamBeginDate, 0),
    @sortOrder, ifnull(@isStartOfModule, 0), ifnull(@isEndOfModule, 0), ifnull(@hasElearning, 0)
WHERE NOT EXISTS (SELECT 1 FROM tblModuleItems WHERE module_id = @module_id AND item_id = @item_id AND isTempVersion = 0);

SELECT 0 AS [@RETURN_VALUE];
