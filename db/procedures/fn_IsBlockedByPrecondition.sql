-- fn_IsBlockedByPrecondition(@user_id, @container_id, @element_id): 1 if the element waits for preconditions in its container (an item of the module @container_id, or a module of the education offer @container_id, that depends on the preconditions there) and the user has not passed (status 2) each other precondition element of the container, else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblModuleItems e
                         JOIN tblModuleItems p ON p.module_id = e.module_id AND p.isTempVersion = 0 AND p.isPrecondition = 1 AND p.item_id <> e.item_id
                         WHERE e.module_id = @container_id AND e.item_id = @element_id AND e.isTempVersion = 0 AND e.dependsOnPreconditions = 1
                           AND NOT EXISTS (SELECT 1 FROM vUserItemLastStatus s WHERE s.user_id = @user_id AND s.item_id = p.item_id AND s.status = 2))
              OR EXISTS (SELECT 1 FROM tblEduOfferModules e
                         JOIN tblEduOfferModules p ON p.eduOffer_id = e.eduOffer_id AND p.isTempVersion = 0 AND p.isPrecondition = 1 AND p.module_id <> e.module_id
                         WHERE e.eduOffer_id = @container_id AND e.module_id = @element_id AND e.isTempVersion = 0 AND e.dependsOnPreconditions = 1
                           AND NOT EXISTS (SELECT 1 FROM vUserItemLastStatus s WHERE s.user_id = @user_id AND s.item_id = p.module_id AND s.status = 2))
            THEN 1 ELSE 0 END
