-- sp_CheckTrainingsExpirationPeriods @idList: of the given events, those whose booking period has expired (the latest booking date, else the start,
-- has passed) or that are no longer visible (visibleUntil passed): ItemId, ItemTitle, LatestBookingDate, VisibleUntil, StartDate
SELECT t.id AS ItemId, i.title AS ItemTitle, t.latestBookingDate AS LatestBookingDate, t.visibleUntil AS VisibleUntil, t.startDate AS StartDate
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE t.id IN (SELECT id FROM @idList)
    AND (ifnull(t.latestBookingDate, t.startDate) < getdate() OR t.visibleUntil < getdate())
ORDER BY t.startDate;
