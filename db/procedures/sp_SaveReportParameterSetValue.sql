-- sp_SaveReportParameterSetValue @reportParameterSet_id, @reportParameter_id, @value: the value of a parameter in a parameter set
DELETE FROM tblReportParameterSetValues WHERE reportParameterSet_id = @reportParameterSet_id AND reportParameter_id = @reportParameter_id;
INSERT INTO tblReportParameterSetValues (reportParameterSet_id, reportParameter_id, value) VALUES (@reportParameterSet_id, @reportParameter_id, @value);
