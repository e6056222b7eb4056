-- sp_UpdateMediaItem @id, @parent_d, @name: moves the media library entry into the folder @parent_d (the empty guid: top level) under the name @name. Return 1: no such entry.
UPDATE tblMedia SET parent_id = ifnull(@parent_d, parent_id), name = ifnull(@name, name), modified = getdate() WHERE id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
