-- sp_DeleteReportParameterSetPhysical @id: deletes a parameter set of a report with its values
DELETE FROM tblReportParameterSetValues WHERE reportParameterSet_id = @id;
DELETE FROM tblReportParameterSets WHERE id = @id;
