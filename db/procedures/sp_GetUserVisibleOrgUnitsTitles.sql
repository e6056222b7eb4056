-- sp_GetUserVisibleOrgUnitsTitles @user_id, @requesting_user_id, @can_requesting_user_see_all_orgunits: the titles of
-- the user's organisation units (not deleted) that the requesting user may see (all of his mandator's, or those he is
-- manager or delegate of and the units below them: fn_GetManagedOrganisationUnits), each once, in order.
SELECT DISTINCT ou.title
FROM tblUsersOrganisationUnits uo
JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 0
WHERE uo.user_id = @user_id
  AND ou.id IN (SELECT id FROM dbo.fn_GetManagedOrganisationUnits(@requesting_user_id,
      (SELECT mandator_id FROM tableUsers WHERE intUserCn = @requesting_user_id), @can_requesting_user_see_all_orgunits))
ORDER BY ou.title;
