-- sp_GetMailTemplate @mandator_id, @codekey: the mail template of the mandator with that code key: who receives its mails and how, its sender, signature and variant data
SELECT t.* FROM vMailTemplates t
WHERE t.mandator_id = @mandator_id AND t.codekey = @codekey;
