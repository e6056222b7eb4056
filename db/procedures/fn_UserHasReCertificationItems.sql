-- fn_UserHasReCertificationItems(@userId): 1 when the recertification tile has items for the user (as
-- sp_TileRecertificationItems lists them): his certificates that expire (vUserItemExpiration, not those that never expire)
-- in items of his mandator (not deleted) of a certification type the mandator works with; else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM vUserItemExpiration rx
    JOIN vItemsCurrent ri ON ri.id = rx.item_id AND ri.deleted IS NULL
    JOIN tableUsers ru ON ru.intUserCn = rx.user_id AND ru.mandator_id = ri.mandator_id
    WHERE rx.user_id = @userId AND rx.expirationState <> 3
      AND rx.certificationType IN (SELECT id FROM fn_GetAllowedCertificationTypes(ru.mandator_id))) THEN 1 ELSE 0 END
