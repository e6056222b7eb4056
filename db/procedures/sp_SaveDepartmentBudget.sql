-- sp_SaveDepartmentBudget @mandator_id, @department, @year, @amount: sets (amount NULL: removes) the budget of a department for a year
DELETE FROM tblDepartmentBudgets WHERE mandator_id = @mandator_id AND department = @department AND year = @year;
INSERT INTO tblDepartmentBudgets (mandator_id, department, year, amount)
SELECT @mandator_id, @department, @year, @amount WHERE @amount IS NOT NULL;
