-- sp_GetItemBookingRequestOrgUnits @item_id, @user_ids (typeIntList): the organisation units (organisationUnit_id,
-- title, the user's position there; not deleted) of the users of the list who ask for a booking of the item, with the
-- state of their booking of it (bookingState, requested; none yet: NULL).
SELECT uo.user_id, uo.organisationunit_id AS organisationUnit_id, ou.title, uo.position, b.bookingState, b.requested
FROM tblUsersOrganisationUnits uo
JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 0
LEFT JOIN tblUserItemBookings b ON b.item_id = @item_id AND b.user_id = uo.user_id
WHERE uo.user_id IN (SELECT id FROM @user_ids)
ORDER BY uo.user_id, ou.title;
