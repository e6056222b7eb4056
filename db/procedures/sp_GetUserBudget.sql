-- sp_GetUserBudget @user_id: the budgets of a user by year
SELECT user_id, year, amount FROM tblUserBudgets WHERE user_id = @user_id ORDER BY year;
