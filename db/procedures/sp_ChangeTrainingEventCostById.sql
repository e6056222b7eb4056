-- sp_ChangeTrainingEventCostById @id, @amount: changes the amount of a cost entry; return status 1 when there is no such entry
UPDATE tblTrainingEventCosts SET amount = @amount WHERE id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
