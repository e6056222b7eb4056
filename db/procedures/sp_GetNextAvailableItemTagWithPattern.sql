-- sp_GetNextAvailableItemTagWithPattern @pattern: the next free tag of the pattern ("%" stands for the counter, e.g. "2026-TEL-%"): the pattern with the counter one above the highest one that the tags of the items matching the pattern hold (1 if none)
SELECT replace(@pattern, '%', CAST(1 + ifnull(MAX(CAST(c.counter AS int)), 0) AS nvarchar)) AS tag
FROM (SELECT @pattern AS pattern) p
LEFT JOIN (SELECT substr(i.tag, instr(@pattern, '%'), length(i.tag) - length(@pattern) + 1) AS counter
           FROM vItemsCurrent i
           WHERE i.tag LIKE @pattern AND length(i.tag) >= length(@pattern)
               AND substr(i.tag, 1, instr(@pattern, '%') - 1) = substr(@pattern, 1, instr(@pattern, '%') - 1)
               AND substr(i.tag, length(i.tag) - (length(@pattern) - instr(@pattern, '%')) + 1) = substr(@pattern, instr(@pattern, '%') + 1)) c
    ON c.counter <> '' AND c.counter NOT GLOB '*[^0-9]*';
