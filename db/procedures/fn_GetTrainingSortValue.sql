-- fn_GetTrainingSortValue(@sortOrder, @title, @startDate, @endDate, @statusCode, @statusDate): the value a list of a user's events sorts by for a
-- BOTraining.SortSpec (@sortOrder / 2: 0 title, 2 end, 3 status, 5 created: the status date; else the start); odd sort orders sort it descending
SELECT CASE @sortOrder / 2 WHEN 0 THEN @title WHEN 2 THEN @endDate WHEN 3 THEN @statusCode WHEN 5 THEN @statusDate ELSE @startDate END
