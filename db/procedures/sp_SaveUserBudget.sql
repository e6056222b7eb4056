-- sp_SaveUserBudget @user_id, @year, @amount: sets (amount NULL: removes) the budget of a user for a year
DELETE FROM tblUserBudgets WHERE user_id = @user_id AND year = @year;
INSERT INTO tblUserBudgets (user_id, year, amount) SELECT @user_id, @year, @amount WHERE @amount IS NOT NULL;
