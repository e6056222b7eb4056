-- sp_GetItemVersions @item_id: the committed versions of the item (newest first) with who created them and when.
SELECT i.id, i.version, i.mainVersion, i.title, i.versionCreated, i.versionCreatedBy_user_id AS versionCreatedByUserId,
       trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS versionCreatedBy
FROM tblItems i
LEFT JOIN v_Users u ON u.intUserCn = i.versionCreatedBy_user_id
WHERE i.id = @item_id AND i.isTempVersion = 0
ORDER BY i.version DESC;
