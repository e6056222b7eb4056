-- sp_GetTopicAreaInfo @topicArea_id, @user_id: what the info page of a topic area shows the user: its title, title for
-- learners and description in his language (else the lowest language there is), image, contact, and how many of its
-- items the catalog offers him (itemCount) and how many of them he has (assignedItemCount).
SELECT ta.id, ta.mandator_id, ta.tag, ta.image_file_id, ta.sortOrder,
       (SELECT r.text FROM tblResources r WHERE r.id = ta.localizedTitle_id ORDER BY r.language_id = (SELECT u.language_id FROM tableUsers u WHERE u.intUserCn = @user_id) DESC, r.language_id LIMIT 1) AS title,
       (SELECT r.text FROM tblResources r WHERE r.id = ta.localizedTitleForLearners_id ORDER BY r.language_id = (SELECT u.language_id FROM tableUsers u WHERE u.intUserCn = @user_id) DESC, r.language_id LIMIT 1) AS titleForLearners,
       (SELECT r.text FROM tblResources r WHERE r.id = ta.localizedDescription_id ORDER BY r.language_id = (SELECT u.language_id FROM tableUsers u WHERE u.intUserCn = @user_id) DESC, r.language_id LIMIT 1) AS description,
       c.id AS contact_id, c.name AS contactName, c.email AS contactEmail, c.telephoneNumber AS contactTelephoneNumber,
       CAST((SELECT COUNT(*) FROM tblTopicAreaItems tai JOIN vUserCatalogItems ci ON ci.item_id = tai.item_id AND ci.user_id = @user_id
             WHERE tai.topicArea_id = ta.id) AS int) AS itemCount,
       CAST((SELECT COUNT(DISTINCT tai.item_id) FROM tblTopicAreaItems tai JOIN vUserItems ui ON ui.item_id = tai.item_id AND ui.user_id = @user_id
             WHERE tai.topicArea_id = ta.id) AS int) AS assignedItemCount
FROM tblTopicAreas ta
LEFT JOIN tblContacts c ON c.id = ta.contact_id
WHERE ta.id = @topicArea_id AND ta.deleted IS NULL;
