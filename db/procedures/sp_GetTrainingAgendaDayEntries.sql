-- sp_GetTrainingAgendaDayEntries @agendaDay_id: the entries of an agenda day in order
SELECT e.id, e.agendaDay_id, e.orderId, e.duration, e.type, e.topic_id, e.topic, e.content_id, e.content, e.target, e.method_codeKey,
    e.competence, e.media, e.isScoreable
FROM tblTrainingAgendaDayEntries e
WHERE e.agendaDay_id = @agendaDay_id ORDER BY e.orderId;
