-- sp_StatsThemeGetImportDates @theme_id, @firstImport OUTPUT, @lastImport OUTPUT: when the theme's content was first and last imported (over its committed versions)
SELECT min(importedDate) AS [@firstImport], max(importedDate) AS [@lastImport] FROM tblThemes WHERE id = @theme_id AND isTempVersion = 0;
