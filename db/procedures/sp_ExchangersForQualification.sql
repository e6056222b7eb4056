-- sp_ExchangersForQualification @mandator_id, @qualification_id: the exchangers of a qualification of the mandator with their activation
SELECT qe.codeKey, CAST(qe.isActive AS int) AS isActive
FROM tblQualificationsExchangers qe
WHERE qe.qualification_id = @qualification_id
  AND EXISTS (SELECT 1 FROM tblObjects o WHERE o.id = qe.qualification_id AND o.mandator_id = @mandator_id);
