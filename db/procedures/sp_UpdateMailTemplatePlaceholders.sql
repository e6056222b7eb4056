-- sp_UpdateMailTemplatePlaceholders @codekey, @placeholderList typeStringList: records the placeholders the template uses (those it had stay)
INSERT INTO tblMailTemplatePlaceholders (codekey, placeholder)
SELECT DISTINCT @codekey, p.text FROM @placeholderList p
WHERE p.text IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblMailTemplatePlaceholders x WHERE x.codekey = @codekey AND x.placeholder = p.text);
