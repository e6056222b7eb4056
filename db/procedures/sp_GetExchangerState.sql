-- sp_GetExchangerState @qualificationExchanger_id: whether the exchanger runs (exchangerState 1) or not (0)
SELECT exchangerState FROM tblQualificationsExchangers WHERE id = @qualificationExchanger_id;
