-- sp_GetMandatorInfo @mandator_id: the mandator's own data, deleted ones included, with the names of the users who
-- created and last changed it (createdBy, modifiedBy).
SELECT m.id, m.name, m.description, m.host, m.educationProvider, m.companyId, m.certificatePassword,
    m.logicallyDeletionDate, m.deleted, m.created, cu.descUserCn AS createdBy, m.modified, mu.descUserCn AS modifiedBy
FROM tableMandators m
LEFT JOIN tableUsers cu ON cu.intUserCn = m.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = m.modifiedBy
WHERE m.id = @mandator_id;
