/*
 * Carries one dependency found while validating an organisation unit: the kind of dependency, the
 * type and title of the dependent item, and a code key for the unit's title.
 */
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Validation;
using static Veldabex.BizObjects.Model.AdminTool.ValidationModels.OrganisationUnitValidationModel;

namespace Veldabex.BizObjects.Model.AdminTool.ValidationModels
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    public class OrganisationUnitValidationModel
    {
        public OrganisationUnitDependencies OrganisationUnitDependency { get; set; }
        public ItemType? DependentItemType { get; set; }
        public string DependentItemTitle { get; set; }
        public string OrganisationUnitTitleCodekey { get; set; }
    }
}
