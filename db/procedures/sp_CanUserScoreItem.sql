-- sp_CanUserScoreItem @item_id, @user_id: the education time (minutes) the user would score now with the item: the item's education time when the user has no score of it yet or the item can be scored again, else 0
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM tblUserItemScores s WHERE s.item_id = @item_id AND s.user_id = @user_id) OR i.canRescore = 1
    THEN i.educationTime ELSE 0 END AS educationTime
FROM vItemsCurrent i WHERE i.id = @item_id;
