-- sp_GetItemBookingRequestOrgUnits @item_id, @user_ids (typeIntList): the organisation units (organisationUnit_id,
-- title, the user's position there) of those users of the list who requested a booking of the item, with their
-- booking state.
SELECT b.user_id, uo.organisationunit_id AS organisationUnit_id, ou.title, uo.position, b.bookingState, b.requested
FROM tblUserItemBookings b
JOIN tblUsersOrganisationUnits uo ON uo.user_id = b.user_id
JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 0
WHERE b.item_id = @item_id AND b.user_id IN (SELECT id FROM @user_ids)
ORDER BY b.user_id, ou.title;
