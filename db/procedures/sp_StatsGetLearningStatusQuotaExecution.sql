-- sp_StatsGetLearningStatusQuotaExecution: created, the time of the data the learning status quota shows: the quota is computed from the users' statuses when asked, so the time of the latest status written
SELECT CAST(max(startDate) AS datetime) AS created FROM tblStatusUserItemHistory;
