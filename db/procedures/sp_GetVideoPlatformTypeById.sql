-- sp_GetVideoPlatformTypeById @platformType: the video platform type
SELECT id AS ID, isEmbeddedSource, name FROM tblVideoPlatformTypes WHERE id = @platformType;
