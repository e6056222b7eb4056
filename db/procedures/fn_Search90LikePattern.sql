-- fn_Search90LikePattern(@value): the LIKE pattern (ESCAPE '\') that finds a search value anywhere in a text; the LIKE escapes [%] [_] [[] []] [^] of BOSearch.CleanUpSearchValue match those characters themselves
SELECT '%' || fn_LikeEscapes(@value) || '%'
