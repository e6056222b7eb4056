-- sp_GetMailTemplatePlaceholders @codekey: the placeholders the template uses
SELECT placeholder FROM tblMailTemplatePlaceholders WHERE codekey = @codekey ORDER BY placeholder;
