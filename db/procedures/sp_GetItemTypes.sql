-- sp_GetItemTypes @isScorable, @isExpirable, @isCertifiable: the item types with those properties (a NULL parameter
-- does not filter).
SELECT id, name, isScorable, isExpirable, isCertifiable, isSearchable
FROM tblItemTypes
WHERE (@isScorable IS NULL OR isScorable = @isScorable)
  AND (@isExpirable IS NULL OR isExpirable = @isExpirable)
  AND (@isCertifiable IS NULL OR isCertifiable = @isCertifiable)
ORDER BY id;
