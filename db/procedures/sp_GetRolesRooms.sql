-- sp_GetRolesRooms @role_id, @mandator_id: the rooms (roomCodekey) the role of the mandator is kept out of.
SELECT role_id, roomCodekey
FROM tblRolesRooms
WHERE role_id = @role_id AND mandator_id = @mandator_id
ORDER BY roomCodekey;
