-- sp_ExchangersForQualification @mandator_id, @qualification_id: the exchangers of a qualification with their activation
SELECT qe.codeKey, CAST(qe.isActive AS int) AS isActive
FROM tblQualificationsExchangers qe
WHERE qe.qualification_id = @qualification_id;
