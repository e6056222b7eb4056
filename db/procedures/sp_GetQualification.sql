-- sp_GetQualification @id, @version: the qualification: its object (in the version @version, else the current one) and its latest qualification row not above that version; userQualificationPeriodsStarted: 1 once users have periods in it
SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.description, o.created, o.createdBy_user_id,
       o.modified, o.modifiedBy_user_id, o.deleted, o.deletedBy_user_id,
       q.minTime, q.minTimeYearly, q.periodDurationMonths, q.periodStepMonths, q.periodBeginning, q.saveEducationTimeFromTransitionalYear, q.referenceKey,
       CAST(EXISTS (SELECT 1 FROM tblUserQualificationPeriods p WHERE p.qualification_id = o.id) AS int) AS userQualificationPeriodsStarted
FROM tblObjects o
JOIN tblQualifications q ON q.id = o.id
WHERE o.id = @id
  AND ((@version IS NULL AND o.isTempVersion = 0 AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0))
       OR o.version = @version)
  AND q.version = (SELECT MAX(y.version) FROM tblQualifications y WHERE y.id = o.id AND (@version IS NULL OR y.version <= @version));
