-- fn_BelowOrgUnitCodekey(@codekey, @value, @mandator_id): 1 when the mandator's organisation unit with the code key @codekey
-- is the one with the code key @value or below it, else 0. (The arguments are read once, in "args", where no table is in
-- scope, so that a column an argument names is the caller's.)
WITH RECURSIVE args(codekey, value, mandator_id) AS (SELECT @codekey, @value, @mandator_id),
up(id, parent_id, codekey, depth) AS (
    SELECT ou.id, ou.parent_id, ou.codekey, 0 FROM tblOrganisationUnits ou JOIN args a ON ou.codekey = a.codekey AND ou.mandator_id = a.mandator_id
    UNION ALL SELECT ou.id, ou.parent_id, ou.codekey, up.depth + 1 FROM tblOrganisationUnits ou JOIN up ON ou.id = up.parent_id WHERE up.depth < 100
)
SELECT CASE WHEN EXISTS (SELECT 1 FROM up JOIN args a ON up.codekey = a.value) THEN 1 ELSE 0 END
