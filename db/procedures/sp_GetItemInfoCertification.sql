-- sp_GetItemInfoCertification @item_id, @user_id, @version: the certification of the item (of that version, else the
-- current one): its certificate, certification type and recertification spans, with the user's dates in it (assignedDate,
-- overrideDate: when his certificate expires).
SELECT i.id, i.itemType_id, i.certificate_id, i.certificationType, i.certYearlyInterval, i.certYearlyStartYear,
       i.overrideSpanMonths, i.overrideInitialMonths, i.overrideAlertSpanMonths, i.override2ndAlertSpanWeeks,
       ifnull(o.assignedDate, (SELECT a.assigned FROM tblUserItemAssignments a WHERE a.user_id = @user_id AND a.item_id = i.id)) AS assignedDate,
       o.overrideDate
FROM tblItems i
LEFT JOIN tblStatusUserItemOverride o ON o.user_id = @user_id AND o.item_id = i.id
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
