-- sp_DeleteMediaItemPhysical @id: removes the media library entry with everything below it, and their stored files
DELETE FROM tblFiles WHERE id IN (
    SELECT file_id FROM tblMedia WHERE id IN (WITH RECURSIVE below(id) AS (SELECT @id UNION ALL SELECT m.id FROM tblMedia m JOIN below b ON m.parent_id = b.id) SELECT id FROM below));
DELETE FROM tblMedia WHERE id IN (WITH RECURSIVE below(id) AS (SELECT @id UNION ALL SELECT m.id FROM tblMedia m JOIN below b ON m.parent_id = b.id) SELECT id FROM below);
