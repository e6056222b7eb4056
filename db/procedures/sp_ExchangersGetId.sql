-- sp_ExchangersGetId @exchangerCodeKey, @qualification_id: the id of an exchanger of a qualification and the title of the qualification (its current object)
SELECT qe.id, o.title
FROM tblQualificationsExchangers qe
LEFT JOIN tblObjects o ON o.id = qe.qualification_id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
WHERE qe.qualification_id = @qualification_id AND qe.codeKey = @exchangerCodeKey;
