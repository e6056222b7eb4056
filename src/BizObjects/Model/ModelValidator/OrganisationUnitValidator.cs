/*
 * Splits a packed dependency number of an organisation unit into enum members and turns the
 * resulting list into a localised HTML-ish message for confirming a deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Validation;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.Model.ModelValidator
{
	public class OrganisationUnitValidator :
		IBaseModelValidator<BOOrganisationUnits.OrganisationUnit, Veldabex.Core.Enums.Validation.OrganisationUnitDependencies>
	{
		/// <summary>
		/// Works greedily over the enum values from largest to smallest: each value that still fits
		/// into the remainder is taken and the remainder reduced. With members valued 1, 2 and 4, a
		/// total of 5 gives 4, leaving 1, and then 1. Each member is used as a divisor, so none may
		/// be zero.
		/// </summary>
		public IList<OrganisationUnitDependencies> GetDependencyListOnDeletion(BOOrganisationUnits.OrganisationUnit organisationUnit)
		{
			IList<OrganisationUnitDependencies> dependencyList = new List<OrganisationUnitDependencies>();
			int dependencyOUValue = organisationUnit.GetOUDependenciesValue();

			foreach (OrganisationUnitDependencies ouDependencyValue in Enum.GetValues(typeof(OrganisationUnitDependencies)).Cast<OrganisationUnitDependencies>().OrderByDescending(item => item))
			{
				if (dependencyOUValue / (int)ouDependencyValue >= 1)
				{
					dependencyList.Add(ouDependencyValue);
					dependencyOUValue = dependencyOUValue % (int)ouDependencyValue;
				}
			}

			// The result is sorted ascending, whatever order the values were taken in.
			return dependencyList.OrderBy(item => item).ToList();
		}
		/// <summary>
		/// Returns an empty string for an empty list; otherwise the question and title lines come
		/// first, then one "&lt;br&gt; - " line per dependency, with a resource key formed from the
		/// member's name.
		/// </summary>
		public string GetValidationResultsMessage(IAppUser executingUser, IList<OrganisationUnitDependencies> OUDependencies)
		{
			var messageBuilder = new StringBuilder();
			if (OUDependencies.Any())
			{
				messageBuilder.AppendLine(executingUser.ResourceString("AdminTool.OrganisationUnits.DependencyOnDeletion.Question"));
				messageBuilder.AppendLine(executingUser.ResourceString("AdminTool.OrganisationUnits.DependencyOnDeletion.Title"));
				OUDependencies.ToList().ForEach(ouDependency => messageBuilder.AppendLine($"<br> - { executingUser.ResourceString(string.Format("AdminTool.OrganisationUnits.DependencyOnDeletion.{0}", ouDependency.ToString()))}"));
			}

			return messageBuilder.ToString();
		}
	}
}
