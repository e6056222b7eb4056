-- sp_GetSCORMValueCount @IndexNameSpace, @theme_id, @RefId, @UserId: return value = how many elements the array @IndexNameSpace (e.g. 'cmi.objectives') holds in the committed values of the user in the theme's SCO
SELECT COUNT(DISTINCT substr(rest, 1, instr(rest, '.') - 1)) AS [@RETURN_VALUE]
FROM (SELECT substr(VariableName, length(@IndexNameSpace) + 2) AS rest
      FROM tblSCORMData
      WHERE theme_id = @theme_id AND RefID = ifnull(@RefId, '') AND UserId = @UserId
        AND substr(VariableName, 1, length(@IndexNameSpace) + 1) = @IndexNameSpace || '.')
WHERE rest GLOB '[0-9]*.*';
