-- sp_GetTopicAreaNonLocalized @topicAreaId: the topic area's own columns (ids of its texts, contact, order, who
-- created, changed and deleted it).
SELECT ta.id, ta.mandator_id, ta.image_file_id, ta.localizedTitle_id, ta.localizedTitleForLearners_id,
       ta.localizedDescription_id, ta.contact_id, ta.sortOrder, ta.created,
       trim(ifnull(cu.firstname, '') || ' ' || ifnull(cu.lastname, '')) AS createdBy, ta.createdBy_user_id, ta.modified,
       trim(ifnull(mu.firstname, '') || ' ' || ifnull(mu.lastname, '')) AS modifiedBy, ta.modifiedBy_user_id, ta.deleted,
       trim(ifnull(du.firstname, '') || ' ' || ifnull(du.lastname, '')) AS deletedBy, ta.deletedBy_user_id, ta.tag,
       ta.isLinkGenerated
FROM tblTopicAreas ta
LEFT JOIN tableUsers cu ON cu.intUserCn = ta.createdBy_user_id
LEFT JOIN tableUsers mu ON mu.intUserCn = ta.modifiedBy_user_id
LEFT JOIN tableUsers du ON du.intUserCn = ta.deletedBy_user_id
WHERE ta.id = @topicAreaId;
