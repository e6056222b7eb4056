-- sp_DeleteRolesRoomsPhysical @role_id, @roomCodekey, @mandator_id: lets the role of the mandator into the room again.
DELETE FROM tblRolesRooms
WHERE role_id = @role_id AND roomCodekey = @roomCodekey AND mandator_id = @mandator_id;
