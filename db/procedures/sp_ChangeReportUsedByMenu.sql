-- sp_ChangeReportUsedByMenu @codekey, @isUsedByMenu: whether the reports of that codekey are offered in the menu
UPDATE tblReports SET isUsedByMenu = ifnull(@isUsedByMenu, 0) WHERE codekey = @codekey;
