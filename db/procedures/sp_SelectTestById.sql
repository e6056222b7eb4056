-- sp_SelectTestById @test_id, @language_id: the test (item and TAS data; the title for learners in the item's language, else the title)
SELECT i.id, i.mandator_id, i.title, CASE WHEN ifnull(i.language_id, @language_id) = @language_id THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS titleForLearners,
       i.description, i.language_id, t.internalName, t.player_id, t.isGroupTest, t.questionCount, t.passingScore
FROM vItemsCurrent i
JOIN tblTasTests t ON t.id = i.id
WHERE i.id = @test_id;
