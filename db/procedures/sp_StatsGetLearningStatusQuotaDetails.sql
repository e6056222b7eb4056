-- sp_StatsGetLearningStatusQuotaDetails @current_user_id, @mandator_id, @itemFilter, @pattern1, @pattern2, @recordsPerPage, @cursorPos, @recordsInDatabase (in/out), @accountFilter, @targetGroup_id, @organisationUnits typeGuidList, @childManagersOnly: a page (from row @cursorPos, 1-based; all when @recordsPerPage is NULL) of the mandator's users with the education offers they get (title matching the patterns; @itemFilter 0 all, 1 the mandatory ones, 2 the others), of the target group and organisation units given (the units below too unless @childManagersOnly), login containing @accountFilter, those the current user may see: user_id, login, names, eduOffer_id, title, how many courses, how many passed, the quota in percent; @recordsInDatabase: how many rows
DROP TABLE IF EXISTS temp.quotaDetails;
CREATE TEMP TABLE quotaDetails AS
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, i.id AS eduOffer_id, i.title,
    CAST(count(DISTINCT s.item_id) AS int) AS coursesCount, CAST(count(DISTINCT CASE WHEN s.status = 2 THEN s.item_id END) AS int) AS passedCount,
    CAST(round(100.0 * count(DISTINCT CASE WHEN s.status = 2 THEN s.item_id END) / count(DISTINCT s.item_id), 2) AS float) AS quota
FROM vUserEduOfferItemStatus s
JOIN v_Users u ON u.intUserCn = s.user_id AND u.mandator_id = @mandator_id
JOIN vItemsCurrent i ON i.id = s.eduOffer_id AND i.deleted IS NULL
JOIN tblEduOffers e ON e.id = i.id AND e.isTempVersion = 0 AND e.version = i.version
WHERE (@pattern1 IS NULL OR i.title LIKE @pattern1) AND (@pattern2 IS NULL OR i.title LIKE @pattern2)
  AND (ifnull(@itemFilter, 0) = 0 OR (@itemFilter = 1 AND e.isMandatory = 1) OR (@itemFilter = 2 AND e.isMandatory = 0))
  AND (@accountFilter IS NULL OR u.descUserCn LIKE '%' || @accountFilter || '%')
  AND (@targetGroup_id IS NULL OR u.intUserCn IN (SELECT UserCn FROM tblUsersTargetGroups WHERE targetGroup_id = @targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @organisationUnits) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @organisationUnits) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1
GROUP BY u.intUserCn, u.descUserCn, u.firstname, u.lastname, i.id, i.title;
SELECT count(*) AS [@recordsInDatabase] FROM quotaDetails;
SELECT user_id, login, firstname, lastname, CAST(eduOffer_id AS uniqueidentifier) AS eduOffer_id, title, coursesCount, passedCount, CAST(quota AS float) AS quota FROM quotaDetails
ORDER BY lastname, firstname, title LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
