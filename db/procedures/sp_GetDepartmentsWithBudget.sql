-- sp_GetDepartmentsWithBudget @mandator_id, @sortOrder, @cursorPos, @recordsPerPage, @year, @recordsInDatabase OUTPUT: a page of the mandator's department budgets (of the year @year; all years when NULL) with the costs of the events of the department's titles
-- starting in that year (costs) and what is left (remaining); sortOrder (odd: descending): 0/1 department, 2/3 year, 4/5 budget, 6/7 costs; recordsInDatabase: the number of all of them
DROP TABLE IF EXISTS temp.departmentsWithBudget;
CREATE TEMP TABLE departmentsWithBudget AS
SELECT b.department, b.year, b.amount,
    ifnull((SELECT SUM(c.amount) FROM tblTrainingEventCosts c JOIN tblTrainings t ON t.id = c.trainingEvent_id JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
        WHERE tt.mandator_id = b.mandator_id AND tt.department = b.department AND CAST(strftime('%Y', t.startDate) AS int) = b.year), 0) AS costs
FROM tblDepartmentBudgets b
WHERE b.mandator_id = @mandator_id AND (@year IS NULL OR b.year = @year);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.departmentsWithBudget;

SELECT CAST(department AS nvarchar) AS department, CAST(year AS int) AS year, CAST(amount AS decimal) AS amount, CAST(costs AS decimal) AS costs,
    CAST(ifnull(amount, 0) - costs AS decimal) AS remaining
FROM temp.departmentsWithBudget
ORDER BY CASE ifnull(@sortOrder, 0) WHEN 0 THEN department WHEN 2 THEN year WHEN 4 THEN amount WHEN 6 THEN costs END ASC,
    CASE @sortOrder WHEN 1 THEN department WHEN 3 THEN year WHEN 5 THEN amount WHEN 7 THEN costs END DESC, department, year
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.departmentsWithBudget;
