-- sp_GetAssignedTargetGroupEduOffers @targetGroupId, @mandatorId, @tgm_user_id: the education offers (id, title) of the
-- mandator that the target group is assigned to; with @tgm_user_id only those the target group manager may see: offers
-- assigned to a target group he manages.
SELECT e.id, e.title
FROM tblEduOfferTargetGroups et
JOIN vItemsCurrent e ON e.id = et.eduOffer_id
WHERE et.targetGroup_id = @targetGroupId AND e.mandator_id = @mandatorId AND e.deleted IS NULL
  AND (@tgm_user_id IS NULL OR EXISTS (
      SELECT 1 FROM tblEduOfferTargetGroups x JOIN tblTargetGroupManagers m ON m.targetGroup_id = x.targetGroup_id
      WHERE x.eduOffer_id = e.id AND m.user_id = @tgm_user_id))
ORDER BY e.title;

SELECT 0 AS [@RETURN_VALUE];
