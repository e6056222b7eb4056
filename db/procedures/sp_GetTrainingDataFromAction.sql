-- sp_GetTrainingDataFromAction @identifier: a training action (by its Identifier) with its user (user_id, login, names, mandatorName) and the event's
-- data the training actions and the action PDFs read (title, titleForLearners, tag, dates, buffers, organizer, external link, the title's invitation
-- template and event feedback, isMicroTraining, isMsTeams); one row
SELECT s.identifier, s.actionCodeKey, s.statusCode, s.actionTime, s.user_id, u.descUserCn AS login, u.firstname, u.lastname, m.name AS mandatorName,
    t.id, t.id AS training_id, t.mandator_id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, i.description, t.startDate, t.endDate, t.location,
    t.bufferBefore, t.bufferAfter, t.organizer_id, t.externalLink, t.externalLinkLabel, t.isMicroTraining, t.isMsTeams, t.isVirtual,
    tt.invitationMailTemplate_id, tt.eventFeedback_id
FROM tblUserTrainingStatus s JOIN tblTrainings t ON t.id = s.training_id
JOIN tableUsers u ON u.intUserCn = s.user_id JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
WHERE s.identifier = @identifier;
