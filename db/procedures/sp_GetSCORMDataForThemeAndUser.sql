-- sp_GetSCORMDataForThemeAndUser @theme_id, @user_id, @themeSession_id: per SCO (ref_id) of the theme the user's
-- lesson status (cmi.core.lesson_status) and score (cmi.core.score.raw, float): his committed values, or with
-- @themeSession_id the last ones that theme session committed.
SELECT r.ref_id,
    (SELECT v.Data FROM tblSCORMData v WHERE @themeSession_id IS NULL AND v.UserId = @user_id AND v.theme_id = @theme_id AND v.RefID = r.ref_id AND v.VariableName = 'cmi.core.lesson_status'
     UNION ALL
     SELECT h.Data FROM (SELECT h.Data, h.TimeStamp FROM tblThemeSessionSCORMData h WHERE h.themeSession_id = @themeSession_id AND h.RefID = r.ref_id
                         AND h.VariableName = 'cmi.core.lesson_status' ORDER BY h.TimeStamp DESC, h.rowid DESC LIMIT 1) h) AS lesson_status,
    CAST((SELECT nullif(v.Data, '') FROM tblSCORMData v WHERE @themeSession_id IS NULL AND v.UserId = @user_id AND v.theme_id = @theme_id AND v.RefID = r.ref_id AND v.VariableName = 'cmi.core.score.raw'
     UNION ALL
     SELECT nullif(h.Data, '') FROM (SELECT h.Data FROM tblThemeSessionSCORMData h WHERE h.themeSession_id = @themeSession_id AND h.RefID = r.ref_id
                         AND h.VariableName = 'cmi.core.score.raw' ORDER BY h.TimeStamp DESC, h.rowid DESC LIMIT 1) h) AS float) AS score
FROM (SELECT DISTINCT d.RefID AS ref_id FROM tblSCORMData d
      WHERE @themeSession_id IS NULL AND d.UserId = @user_id AND d.theme_id = @theme_id AND d.RefID <> ''
        AND d.VariableName IN ('cmi.core.lesson_status', 'cmi.core.score.raw')
      UNION
      SELECT DISTINCT h.RefID FROM tblThemeSessionSCORMData h
      WHERE h.themeSession_id = @themeSession_id AND h.user_id = @user_id AND h.theme_id = @theme_id AND h.RefID <> ''
        AND h.VariableName IN ('cmi.core.lesson_status', 'cmi.core.score.raw')) r
ORDER BY r.ref_id;
