-- sp_GetDepartmentBudget @mandator_id, @department: the budgets of a department by year
SELECT mandator_id, department, year, amount FROM tblDepartmentBudgets
WHERE mandator_id = @mandator_id AND department = @department ORDER BY year;
