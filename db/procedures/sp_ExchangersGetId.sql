-- sp_ExchangersGetId @exchangerCodeKey, @qualification_id: the id of a qualification’s exchanger and the qualification’s title
SELECT qe.id, q.title
FROM tblQualificationsExchangers qe
LEFT JOIN tblQualifications q ON q.id = qe.qualification_id
WHERE qe.qualification_id = @qualification_id AND qe.codeKey = @exchangerCodeKey;
