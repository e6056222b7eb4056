-- sp_SetVirtualClassroomID @user_id, @vitero_id, @netucate_id: stores the user's id in the virtual class room (the one
-- given; the other stays).
INSERT INTO tblUserExternalReferences (user_id)
SELECT @user_id WHERE NOT EXISTS (SELECT 1 FROM tblUserExternalReferences WHERE user_id = @user_id);

UPDATE tblUserExternalReferences
SET vitero_id = ifnull(@vitero_id, vitero_id), netucate_id = ifnull(@netucate_id, netucate_id)
WHERE user_id = @user_id;
