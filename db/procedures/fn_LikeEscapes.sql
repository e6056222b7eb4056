-- fn_LikeEscapes(@pattern): a T-SQL LIKE pattern as SQLite's LIKE with ESCAPE '\' reads it: the escapes [%] [_] [[] []] [^] (DbUtil, BOSearch.CleanUpSearchValue) match those characters themselves, % and _ stay wildcards
SELECT replace(replace(replace(replace(replace(replace(@pattern, '\', '\\'), '[%]', '\%'), '[_]', '\_'), '[[]', '['), '[]]', ']'), '[^]', '^')
