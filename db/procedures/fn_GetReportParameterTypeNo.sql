-- fn_GetReportParameterTypeNo(@type): the number of a report parameter's data type (BOReports.ParameterType) from its name; 0 (String) for an unknown name
SELECT CASE @type WHEN 'String' THEN 0 WHEN 'Integer' THEN 1 WHEN 'Float' THEN 2 WHEN 'Date' THEN 3 WHEN 'Guid' THEN 4
    WHEN 'StringDDL' THEN 5 WHEN 'IntegerDDL' THEN 6 WHEN 'GuidDDL' THEN 7 WHEN 'DateRange' THEN 8 WHEN 'TargetGroup' THEN 9
    WHEN 'Mandator' THEN 10 WHEN 'User' THEN 11 WHEN 'EduOffer' THEN 12 WHEN 'Module' THEN 13 WHEN 'Theme' THEN 14 WHEN 'Test' THEN 15
    WHEN 'Training' THEN 16 WHEN 'OrgUnit' THEN 17 WHEN 'OrgUnitTg' THEN 18 ELSE 0 END
