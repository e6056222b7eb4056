-- sp_UserAuthorizedForItem @item_id, @itemType_id, @mandator_id, @user_id, @multiMandator, @viewModelType: whether the
-- user may open the item of that type (not deleted) in the view (isAuthorized): 0 Curriculum: he has it (vUserItems);
-- 1 EducationCatalog: the catalog offers it to him (vUserCatalogItems), from his mandator @mandator_id, from any
-- mandator with @multiMandator; 2 EducationalHistory: he has a status in it or took part in the training event.
SELECT CAST(CASE
         WHEN NOT EXISTS (SELECT 1 FROM vItemsCurrent i WHERE i.id = @item_id AND i.deleted IS NULL
                          AND (@itemType_id IS NULL OR @itemType_id = 100 OR i.itemType_id = @itemType_id)) THEN 0
         WHEN @viewModelType = 0 THEN EXISTS (SELECT 1 FROM vUserItems WHERE user_id = @user_id AND item_id = @item_id)
         WHEN @viewModelType = 1 THEN EXISTS (SELECT 1 FROM vUserCatalogItems c WHERE c.user_id = @user_id AND c.item_id = @item_id
                                              AND (ifnull(@multiMandator, 0) = 1 OR c.item_mandator_id = @mandator_id))
         WHEN @viewModelType = 2 THEN EXISTS (SELECT 1 FROM tblStatusUserItemHistory WHERE user_id = @user_id AND item_id = @item_id)
                                   OR EXISTS (SELECT 1 FROM tblUserTrainingStatus WHERE user_id = @user_id AND training_id = @item_id)
         ELSE 0 END AS bit) AS isAuthorized;
