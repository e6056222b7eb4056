-- sp_GetTrainingLocationMediaManufacturers: the manufacturers of the media (each once, by name)
SELECT DISTINCT manufacturer FROM tblTrainingLocationMedia
WHERE isDeleted = 0 AND ifnull(manufacturer, '') <> ''
ORDER BY manufacturer;
