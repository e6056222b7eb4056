-- fn_GetQuestionCountForTestExecution(@testId): how many questions a run of the test asks (the question count TAS writes
-- with the test); 0 for a test TAS does not know
SELECT ifnull((SELECT qt.questionCount FROM tblTasTests qt WHERE qt.id = @testId), 0)
