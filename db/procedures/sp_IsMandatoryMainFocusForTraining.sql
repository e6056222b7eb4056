-- sp_IsMandatoryMainFocusForTraining @trainingTitleId: return status 1 when the protocol type of the training title demands a main focus, else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainingTitles tt JOIN tblProtocolTypes p ON p.id = tt.protocolType_id
    WHERE tt.id = @trainingTitleId AND p.mandatoryMainFocus = 1) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
