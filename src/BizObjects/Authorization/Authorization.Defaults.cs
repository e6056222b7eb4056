using System;
using System.Linq;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Authorization
{
    public partial class Authorization
    {
        /// <summary>
        /// Gives a new item the default rights of its model: the default global right, and the default organisation unit right
        /// for each organisation unit of <paramref name="appUser"/>.
        /// </summary>
        public static void SetInitialAuthorizationValues(ItemModel model, AppUser appUser)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (appUser == null)
            {
                throw new ArgumentNullException(nameof(appUser));
            }

            var authorization = model.Authorization;
            authorization.Global = model.GlobalRightDefaultValue;
            // Distinct is needed because ToDictionary throws on a repeated key. Every unit gets
            // the same default right, so duplicates lose nothing.
            authorization.OrganisationUnitsPermissions = appUser.OrganisationUnits
                .Distinct()
                .ToDictionary(organisationUnitId => organisationUnitId, organisationUnitId => model.OrgUnitRightDefaultValue);
        }
    }
}
