-- sp_GetItemInfo @item_id, @user_id, @module_id, @eduOffer_id, @version: what the info page of an item shows the user
-- (of that version, else the current one): its texts and properties, how he has it (assignedType_id, assigned date,
-- the module and education offer; in the module @module_id, else the first he has it in) with its dates and flags
-- there, his latest status in it and whether the module's preconditions keep him from it.
SELECT i.id, i.version, i.itemType_id, i.mandator_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners,
       i.tag, i.description, i.educationTime, i.image_file_id, i.language_id, i.learningType_id, i.learningContent,
       i.trainerInfo, i.contentOwner, i.infoUrl, i.certificate_id, i.isRateable, i.showRatingFromOthers,
       i.isAvailableForLearners, i.contact_id,
       CAST(f.assignedType_id AS int) AS assignedType_id,
       (SELECT a.assigned FROM tblUserItemAssignments a WHERE a.user_id = @user_id AND a.item_id = ifnull(f.eduOffer_id, ifnull(f.module_id, i.id))) AS assignedDate,
       CAST(ifnull(@module_id, f.module_id) AS uniqueidentifier) AS module_id,
       CAST(ifnull(@eduOffer_id, f.eduOffer_id) AS uniqueidentifier) AS eduOffer_id,
       mi.availableFrom, mi.availableTo, mi.beginDate, mi.expirationDate, mi.isMandatory, mi.isOptional, mi.isPrecondition,
       mi.forceCompletion, s.status AS lastStatus, s.score AS lastScore, s.startDate AS lastStatusDate,
       CAST(CASE WHEN ifnull(@module_id, f.module_id) IS NULL THEN 0
                 ELSE dbo.fn_IsBlockedByPrecondition(@user_id, ifnull(@module_id, f.module_id), i.id) END AS bit) AS isBlockedByPrecondition
FROM tblItems i
LEFT JOIN (SELECT ui.* FROM vUserItems ui WHERE ui.user_id = @user_id AND ui.item_id = @item_id
             AND (@module_id IS NULL OR ui.module_id = @module_id) AND (@eduOffer_id IS NULL OR ui.eduOffer_id = @eduOffer_id)
           ORDER BY ui.assignedType_id DESC LIMIT 1) f ON 1 = 1
LEFT JOIN tblModuleItems mi ON mi.module_id = ifnull(@module_id, f.module_id) AND mi.item_id = i.id AND mi.isTempVersion = 0
LEFT JOIN vUserItemLastStatus s ON s.user_id = @user_id AND s.item_id = i.id
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
