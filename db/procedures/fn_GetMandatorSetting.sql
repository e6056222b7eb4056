-- fn_GetMandatorSetting(@mandator_id, @settingKey): the value of a setting of the mandator, else of the default mandator
-- (as Mandator reads its settings); NULL when neither sets it
SELECT ifnull((SELECT ms.settingValue FROM tblMandatorSettings ms WHERE ms.mandator_id = @mandator_id AND ms.settingKey = @settingKey),
              (SELECT ms.settingValue FROM tblMandatorSettings ms JOIN tableMandators md ON md.id = ms.mandator_id
               WHERE md.name = 'default' AND ms.settingKey = @settingKey))
