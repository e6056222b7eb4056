-- sp_GetTrainersByName @mandator_id, @firstName, @lastName: the (not deleted) trainers of the mandator (or multi-mandator ones) with that first and last name (an internal one's are his user's)
SELECT tr.id, tr.mandator_id, tr.user_id, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName, CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName,
    tr.email, tr.company, tr.city, tr.isQualifiedTrainer
FROM tblTrainers tr LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE tr.isDeleted = 0 AND (tr.mandator_id = @mandator_id OR tr.multiMandator = 1)
    AND ifnull(u.firstname, tr.firstName) = @firstName AND ifnull(u.lastname, tr.lastName) = @lastName;
