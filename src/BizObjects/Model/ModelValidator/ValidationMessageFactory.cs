/*
 * Looks up a resource template named after the dependency and fills its placeholders; the number
 * and order of arguments depend on the kind of dependency.
 */
using System;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Validation;
using Veldabex.BizObjects;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.Model.ModelValidator
{
	public class ValidationMessageFactory
	{
		public static String GetOnDeleteOUValidationMessage(OrganisationUnitDependencies dependency, ItemType? itemType, string itemTitle, string ouData, AppUser currentUser)
		{
			string message = currentUser.ResourceString(string.Format("AdminTool.OrganisationUnits.ReferenceDeletion.{0}", dependency.ToString()));
			switch (dependency)
			{
				case OrganisationUnitDependencies.TrainingOrganization:
					return string.Format(message, itemTitle, ouData);
				case OrganisationUnitDependencies.ItemAuthorization:
					// This case needs itemType; a null value makes .Value throw
					// InvalidOperationException.
					return string.Format(message, itemType.Value.ToString(), itemTitle, ouData);
				case OrganisationUnitDependencies.TargetGroupAuthorization:
					return string.Format(message, itemTitle, ouData);
				case OrganisationUnitDependencies.MailTemplateOUVariant:
					return string.Format(message, itemTitle, ouData);
				case OrganisationUnitDependencies.TargetGroupAssignmentsDesign:
					return string.Format(message, itemTitle, ouData);
				case OrganisationUnitDependencies.TrainingSeatsAlocation:
					return string.Format(message, itemTitle, ouData);
				case OrganisationUnitDependencies.MailTemplateOUVariantDeleted:
					// This template receives only the item title.
					return string.Format(message, itemTitle);
				default:
					// Other dependencies get the template unformatted, so it should contain no
					// placeholders.
					return message;
			}
		}
	}
}
