-- fn_BelowOrgUnit(@child, @parent): 1 when the organisation unit @child is @parent or below it, else 0. (The arguments are read once, in "args", where no table is in scope, so that a column an argument names is the caller's.)
WITH RECURSIVE args(child, parent) AS (SELECT @child, @parent),
up(id, parent_id, depth) AS (
    SELECT ou.id, ou.parent_id, 0 FROM tblOrganisationUnits ou JOIN args a ON ou.id = a.child
    UNION ALL SELECT ou.id, ou.parent_id, up.depth + 1 FROM tblOrganisationUnits ou JOIN up ON ou.id = up.parent_id WHERE up.depth < 100
)
SELECT CASE WHEN EXISTS (SELECT 1 FROM up JOIN args a ON up.id = a.parent) THEN 1 ELSE 0 END
