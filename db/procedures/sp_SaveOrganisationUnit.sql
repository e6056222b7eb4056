-- sp_SaveOrganisationUnit @id OUTPUT, @mandator_id, @parent_id, @title, @description, @codekey, @costcentre, @email,
-- @senderEmail, @senderFriendlyName, @groupMailbox, @mailSignature, @reportLevel, @current_user_id, @address_id: saves the
-- organisation unit below @parent_id (a new one, nodeType normal, when @id is NULL; its id is given back).
SELECT lower(ifnull(@id, newid())) AS [@id];

UPDATE tblOrganisationUnits
SET parent_id = @parent_id, title = @title, description = @description, codekey = @codekey, costcentre = @costcentre,
    email = @email, senderEmail = @senderEmail, senderFriendlyName = @senderFriendlyName, groupMailbox = @groupMailbox,
    mailSignature = @mailSignature, reportLevel = @reportLevel, address_id = ifnull(@address_id, address_id),
    modified = getdate(), modifiedBy = @current_user_id
WHERE id = @id;

INSERT INTO tblOrganisationUnits (id, mandator_id, parent_id, title, description, codekey, costcentre, email, nodeType,
    address_id, senderEmail, senderFriendlyName, groupMailbox, mailSignature, reportLevel, created, createdBy, modified, modifiedBy)
SELECT @id, @mandator_id, @parent_id, @title, @description, @codekey, @costcentre, @email, 10,
    @address_id, @senderEmail, @senderFriendlyName, @groupMailbox, @mailSignature, @reportLevel, getdate(), @current_user_id, getdate(), @current_user_id
WHERE NOT EXISTS (SELECT 1 FROM tblOrganisationUnits WHERE id = @id);

SELECT 0 AS [@RETURN_VALUE];
