-- sp_GetDocumentStatusAndReadConfirmation @user_id, @document_id: whether the document asks for a read confirmation, and the user's status in it (2: read and confirmed)
SELECT CAST(d.readConfirmation AS bit) AS readConfirmation,
       CAST(ifnull((SELECT h.status FROM tblStatusUserItemHistory h WHERE h.item_id = d.id AND h.user_id = @user_id ORDER BY h.startDate DESC LIMIT 1),
                   CASE WHEN EXISTS (SELECT 1 FROM tblDocumentReadConfirmations c WHERE c.document_id = d.id AND c.user_id = @user_id) THEN 2 ELSE 0 END) AS int) AS itemStatus
FROM tblDocuments d
WHERE d.id = @document_id
  AND d.version = (SELECT MAX(x.version) FROM tblDocuments x WHERE x.id = d.id);
