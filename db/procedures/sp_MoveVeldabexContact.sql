-- sp_MoveVeldabexContact @id, @mandator_id, @direction: moves a contact of the mandator's list one place up (@direction < 0) or down (> 0): it swaps its place with the neighbour's
SELECT sortOrder AS [@from] FROM tblContacts WHERE id = @id AND mandator_id = @mandator_id AND isVeldabexContact = 1;
SELECT CASE WHEN @direction < 0
    THEN (SELECT max(sortOrder) FROM tblContacts WHERE mandator_id = @mandator_id AND isVeldabexContact = 1 AND sortOrder < @from)
    ELSE (SELECT min(sortOrder) FROM tblContacts WHERE mandator_id = @mandator_id AND isVeldabexContact = 1 AND sortOrder > @from) END AS [@to];
UPDATE tblContacts SET sortOrder = CASE WHEN sortOrder = @to THEN @from ELSE @to END
WHERE mandator_id = @mandator_id AND isVeldabexContact = 1 AND @to IS NOT NULL AND @direction <> 0
  AND (sortOrder = @to OR id = @id);
