-- sp_GetVideoPlatformType @videoPlatformTypeId: the video platform type
SELECT id AS ID, isEmbeddedSource, name FROM tblVideoPlatformTypes WHERE id = @videoPlatformTypeId;
