-- sp_ExchangerAddQualification @qualification_id, @codeKey, @isActive: activates or deactivates an exchanger for a qualification
UPDATE tblQualificationsExchangers SET isActive = @isActive WHERE qualification_id = @qualification_id AND codeKey = @codeKey;
INSERT INTO tblQualificationsExchangers (id, qualification_id, codeKey, isActive)
SELECT newid(), @qualification_id, @codeKey, @isActive
WHERE NOT EXISTS (SELECT 1 FROM tblQualificationsExchangers WHERE qualification_id = @qualification_id AND codeKey = @codeKey);
