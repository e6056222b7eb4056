-- sp_IsReadyForVoluntaryOverride @user_id, @item_id: 1 if the user's status in the item may be overridden voluntarily
-- now: it expires (overrideDate) within the item's alert span (overrideAlertSpanMonths before; at once without) or has
-- expired, and he has not overridden it voluntarily since it was set; else 0
SELECT CAST(EXISTS (
    SELECT 1 FROM tblStatusUserItemOverride o
    JOIN vItemsCurrent i ON i.id = o.item_id
    WHERE o.user_id = @user_id AND o.item_id = @item_id AND o.overrideDate IS NOT NULL
      AND dateadd('month', -ifnull(i.overrideAlertSpanMonths, 0), o.overrideDate) <= getdate()
      AND (o.voluntaryOverrideDate IS NULL OR o.voluntaryOverrideDate < ifnull(o.lastStatusCriteriaChangeDate, o.assignedDate))
) AS bit) AS isReadyForVoluntaryOverride;
