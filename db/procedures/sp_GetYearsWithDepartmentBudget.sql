-- sp_GetYearsWithDepartmentBudget @mandator_id: the years for which the mandator has department budgets, the latest first
SELECT DISTINCT year FROM tblDepartmentBudgets WHERE mandator_id = @mandator_id ORDER BY year DESC;
