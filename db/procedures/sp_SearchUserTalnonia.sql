-- sp_SearchUserTalnonia @mandator_id, @sortOrder, @cursorPos, @recordsPerPage, @recordsInDatabase OUTPUT, @lastName, @surname, @descUserCn, @bossName, @FirstTalnoniaSeminarId, @CurrentTalnoniaSeminarId: a page of the users (not deleted) of the mandator for the
-- Talnonia seminars: last name, first name (@surname), login containing the given text, with a boss (a manager of one of the user's organisation units, or a holder of an organisation role for the user) whose name contains @bossName, in the first and current
-- seminar given (each NULL: any); each row with the bosses' names (bossName) and the seminars' titles. sortOrder (odd: descending): 0/1 last name, 2/3 first name, 4/5 login, 6/7 boss, 8/9 first seminar, 10/11 current seminar; recordsInDatabase: the number of all matches
DROP TABLE IF EXISTS temp.talnoniaUsers;
CREATE TEMP TABLE talnoniaUsers AS
SELECT u.intUserCn AS id,
    (SELECT group_concat(name, ', ') FROM (SELECT DISTINCT trim(ifnull(b.firstname, '') || ' ' || ifnull(b.lastname, '')) AS name
        FROM v_Users b WHERE b.intUserCn <> u.intUserCn AND (
            b.intUserCn IN (SELECT mo.user_id FROM tblUsersOrganisationUnits uo JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = uo.organisationunit_id AND mo.position = 1
                            WHERE uo.user_id = u.intUserCn)
            OR b.intUserCn IN (SELECT r.user_id FROM tblUsersOrganisationRoles r WHERE r.for_user_id = u.intUserCn))
        ORDER BY name)) AS bossName
FROM v_Users u
WHERE u.mandator_id = @mandator_id
    AND (@lastName IS NULL OR u.lastname LIKE '%' || @lastName || '%')
    AND (@surname IS NULL OR u.firstname LIKE '%' || @surname || '%')
    AND (@descUserCn IS NULL OR u.descUserCn LIKE '%' || @descUserCn || '%')
    AND (@FirstTalnoniaSeminarId IS NULL OR u.firstTalnoniaSeminarId = @FirstTalnoniaSeminarId)
    AND (@CurrentTalnoniaSeminarId IS NULL OR u.currentTalnoniaSeminarId = @CurrentTalnoniaSeminarId);
DELETE FROM temp.talnoniaUsers WHERE @bossName IS NOT NULL AND ifnull(bossName, '') NOT LIKE '%' || @bossName || '%';

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.talnoniaUsers;

SELECT u.intUserCn, u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname, u.title, c.email, CAST(x.bossName AS nvarchar) AS bossName,
    u.firstTalnoniaSeminarId, fs.title AS firstTalnoniaSeminar, u.currentTalnoniaSeminarId, cs.title AS currentTalnoniaSeminar
FROM temp.talnoniaUsers x JOIN tableUsers u ON u.intUserCn = x.id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblTalnoniaSeminars fs ON fs.id = u.firstTalnoniaSeminarId LEFT JOIN tblTalnoniaSeminars cs ON cs.id = u.currentTalnoniaSeminarId
ORDER BY CASE ifnull(@sortOrder, 0) WHEN 0 THEN u.lastname WHEN 2 THEN u.firstname WHEN 4 THEN u.descUserCn WHEN 6 THEN x.bossName WHEN 8 THEN fs.title WHEN 10 THEN cs.title END ASC,
    CASE @sortOrder WHEN 1 THEN u.lastname WHEN 3 THEN u.firstname WHEN 5 THEN u.descUserCn WHEN 7 THEN x.bossName WHEN 9 THEN fs.title WHEN 11 THEN cs.title END DESC,
    u.lastname, u.firstname
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.talnoniaUsers;
