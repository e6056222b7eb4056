-- sp_SaveReportParameterSetValues @reportParameterSet_id, @reportParameter_id, @values (typeStringList): the values of a multi select parameter in a parameter set (they replace the earlier ones)
DELETE FROM tblReportParameterSetValues WHERE reportParameterSet_id = @reportParameterSet_id AND reportParameter_id = @reportParameter_id;
INSERT INTO tblReportParameterSetValues (reportParameterSet_id, reportParameter_id, value)
SELECT DISTINCT @reportParameterSet_id, @reportParameter_id, v.text FROM @values v WHERE v.text IS NOT NULL;
