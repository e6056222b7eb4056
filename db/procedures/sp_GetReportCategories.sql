-- sp_GetReportCategories: the report categories in their order
SELECT c.id, c.codekey, c.sortOrder FROM tblReportCategories c ORDER BY c.sortOrder, c.codekey;
