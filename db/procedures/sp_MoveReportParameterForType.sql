-- sp_MoveReportParameterForType @reportParameterType_id, @reportParameter_id, @direction: moves a parameter of a parameter type one place up (@direction < 0) or down (> 0): it swaps its place with the neighbour's
SELECT sortOrder AS [@from] FROM tblReportParameterTypesReportParameters WHERE reportParameterType_id = @reportParameterType_id AND reportParameter_id = @reportParameter_id;
SELECT CASE WHEN @direction < 0
    THEN (SELECT max(sortOrder) FROM tblReportParameterTypesReportParameters WHERE reportParameterType_id = @reportParameterType_id AND sortOrder < @from)
    ELSE (SELECT min(sortOrder) FROM tblReportParameterTypesReportParameters WHERE reportParameterType_id = @reportParameterType_id AND sortOrder > @from) END AS [@to];
UPDATE tblReportParameterTypesReportParameters SET sortOrder = CASE WHEN sortOrder = @to THEN @from ELSE @to END
WHERE reportParameterType_id = @reportParameterType_id AND @to IS NOT NULL AND @direction <> 0
  AND (sortOrder = @to OR reportParameter_id = @reportParameter_id);
