-- sp_CreateRolesRooms @role_id, @roomCodekey, @mandator_id: keeps the role of the mandator out of the room.
INSERT OR IGNORE INTO tblRolesRooms (mandator_id, role_id, roomCodekey)
VALUES (@mandator_id, @role_id, @roomCodekey);
