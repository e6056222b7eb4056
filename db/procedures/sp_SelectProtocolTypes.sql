-- sp_SelectProtocolTypes @mandatorId, @globalSearch, @lastModifiedByFilter, @sortField, @sortAsc, @pageIndex, @recordsPerPage, @totalRecords OUTPUT: a page
-- (@pageIndex from 0) of the protocol types (current object rows, not deleted) of a mandator (NULL: of all) with their settings, whose title or description
-- matches @globalSearch and whose last changer (lastModifiedBy) matches @lastModifiedByFilter (LIKE patterns; NULL: all); sorted by @sortField ('title',
-- 'modified', 'lastModifiedBy', 'description'; else title), @sortAsc 0 descending; totalRecords: all matching
DROP TABLE IF EXISTS temp.protocolTypesByFilter;

CREATE TEMP TABLE protocolTypesByFilter AS
SELECT o.id, o.version, trim(ifnull(mu.firstname, cu.firstname) || ' ' || ifnull(mu.lastname, cu.lastname)) AS lastModifiedBy
FROM tblProtocolTypes p JOIN tblObjects o ON o.id = p.id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
LEFT JOIN v_Users cu ON cu.intUserCn = o.createdBy_user_id LEFT JOIN v_Users mu ON mu.intUserCn = o.modifiedBy_user_id
WHERE o.deleted IS NULL AND (@mandatorId IS NULL OR o.mandator_id = @mandatorId)
    AND (@globalSearch IS NULL OR o.title LIKE @globalSearch OR o.description LIKE @globalSearch);

DELETE FROM temp.protocolTypesByFilter WHERE @lastModifiedByFilter IS NOT NULL AND ifnull(lastModifiedBy, '') NOT LIKE @lastModifiedByFilter;

SELECT COUNT(*) AS [@totalRecords] FROM temp.protocolTypesByFilter;

SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.description, o.created,
    trim(ifnull(cu.firstname, '') || ' ' || ifnull(cu.lastname, '')) AS createdBy, CAST(ifnull(o.modified, o.created) AS datetime) AS modified,
    f.lastModifiedBy AS modifiedBy, f.lastModifiedBy, p.displayCompetencies, p.methodEntryRequired, p.mediaEntryRequired, p.manualAgendaPointScorable,
    p.mandatoryMainFocus, p.pattern, p.agendaRequired
FROM temp.protocolTypesByFilter f JOIN tblObjects o ON o.id = f.id AND o.version = f.version JOIN tblProtocolTypes p ON p.id = o.id
LEFT JOIN v_Users cu ON cu.intUserCn = o.createdBy_user_id
ORDER BY CASE WHEN ifnull(@sortAsc, 1) = 1 THEN CASE lower(@sortField) WHEN 'modified' THEN ifnull(o.modified, o.created) WHEN 'lastmodifiedby' THEN f.lastModifiedBy
        WHEN 'modifiedby' THEN f.lastModifiedBy WHEN 'description' THEN o.description ELSE o.title END END ASC,
    CASE WHEN @sortAsc = 0 THEN CASE lower(@sortField) WHEN 'modified' THEN ifnull(o.modified, o.created) WHEN 'lastmodifiedby' THEN f.lastModifiedBy
        WHEN 'modifiedby' THEN f.lastModifiedBy WHEN 'description' THEN o.description ELSE o.title END END DESC,
    o.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);

DROP TABLE temp.protocolTypesByFilter;
