using Veldabex.Web.Model.AdminTool.ContentManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.BizObjects.Model.AdminTool
{
  /// <summary>
  /// Checks and corrects a model's span settings against the span choices configured on the
  /// mandator, and builds the selectable span lists.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  public class CreditPointSpanManager
  {
      private readonly Mandator _mandator;
      private readonly AppUser _appUser;

      public CreditPointSpanManager(AppUser appUser)
      {
          _appUser = appUser;
          _mandator = appUser.Mandator;
      }

      /// <summary>
      /// Without a user, resource strings are looked up on the mandator.
      /// </summary>
      public CreditPointSpanManager(Mandator mandator)
      {
          _appUser = null;
          _mandator = mandator;
      }

      public bool StatusOverrideAvailable
      {
          get { return _mandator.StatusOverrideSpanChoiceMonths != null; }
      }

      public bool StatusOverrideInitialAvailable
      {
          get
          {
              // The initial and alert choices count only while the status override span itself is
              // available.
              return _mandator.StatusOverrideInitialChoiceMonths != null && StatusOverrideAvailable;
          }
      }

      public bool StatusOverrideAlertAvailable
      {
          get
          {
              return _mandator.StatusOverrideAlertChoiceMonths != null && StatusOverrideAvailable;
          }
      }

      public bool NewEducationTimeAvailable
      {
          get { return _mandator.RequalificationSpanMonths != null && _mandator.FeatureCreditPoints; }
      }

      /// <summary>
      /// Gets the current span value if the span is still valid else the next smallest valid span or the max span.
      /// </summary>
      /// <param name="allSpanValues">Tells which values are valid. If the current span value is not in the list the next smallest value is taken. 
      /// If no value greater than the current span value exists, the max available span value is taken.</param>
      /// <param name="currentValue">The current span value assigned to the user for a specific span (like status override) if there is any. The value is null if no value is assigned.</param>
      /// <param name="spanEnabled">True if the span is enabled. If the span is not enabled zero is returned.</param>
      /// <returns>Returns the valid span value or zero if the span is not enabled, no values are available or there is no span value assigned.</returns>
      public int GetValidSpanValue(IEnumerable<int> allSpanValues, int? currentValue, bool spanEnabled)
      {
          // Returns 0 (meaning no span) when the span is disabled, unassigned, zero, or there is
          // no list to check against.
          if (!spanEnabled || currentValue == null || currentValue == 0 || allSpanValues == null)
              return 0;

          // The list is materialized once so that Contains, Where and Max do not enumerate the
          // source repeatedly.
          List<int> enabledValues = allSpanValues.ToList();
          if (enabledValues.Count == 0)
              return 0;
          if (enabledValues.Contains(currentValue.Value))
              return currentValue.Value;

          // DefaultIfEmpty yields 0 when no allowed value is above the current one, so the check
          // below falls back to the largest allowed value. With {3, 6, 12}: current 4 gives 6,
          // current 24 gives 12.
          int result = enabledValues.Where(val => val > currentValue.Value).DefaultIfEmpty().Min();
          if (result <= 0)
              return enabledValues.Max();

          return result;
      }

      /// <summary>
      /// Upper bound for the alert span: the override span, or the smaller of override and initial
      /// span when an initial span is set. Span 12 with initial 6 gives 6.
      /// </summary>
      public int? StatusOverrideAlertMaxChoice(int? overrideSpan, int? overrideInitial)
      {
          if (overrideInitial.GetValueOrDefault() == 0)
              return overrideSpan;
          return Math.Min(overrideSpan.GetValueOrDefault(), overrideInitial.GetValueOrDefault());
      }

      /// <summary>
      /// Builds value/label pairs for a span selection, with 0 as the "none" entry. Dictionary.Add
      /// throws on a duplicate key, so the choices must be distinct and must not contain 0 when
      /// optionNone is set.
      /// </summary>
      public Dictionary<int, string> GetSpanItems(List<int> mandatorSpanChoices, int? currentExpirationSpan, int? deleteStatusAfterYears,
                                                  out bool areSpansRestrictedByStatusDeleteYears, int maxChoice = int.MaxValue, bool noReducedValue = false,
                                                  bool optionNone = true, string spanResourceSingle = "AdminTool.General.Month", string spanResourceMany = "AdminTool.General.Months")
      {
          areSpansRestrictedByStatusDeleteYears = false;
          Dictionary<int, string> result = new Dictionary<int, string>();
          if (optionNone)
              result.Add(0, _appUser != null ? _appUser.ResourceString("AdminTool.General.ComboBox.None") : _mandator.ResourceString("AdminTool.General.ComboBox.None"));
          if (mandatorSpanChoices == null)
              return result;

          foreach (int choice in mandatorSpanChoices)
          {
              // Choices above maxChoice are skipped before the delete-years check, so they never
              // set the restriction flag.
              if (choice > maxChoice)
                  continue;
              // When currentExpirationSpan is null the comparison is false, so nothing is skipped.
              if (noReducedValue && choice < currentExpirationSpan)
                  continue;
              // Years are converted to months. With 2 years, choices of 24 months and more are
              // dropped and the out flag is set.
              if (deleteStatusAfterYears != null && deleteStatusAfterYears * 12 <= choice)
              {
                  areSpansRestrictedByStatusDeleteYears = true;
                  continue;
              }

              result.Add(choice, string.Format("{0} {1}", choice,
                                               _appUser != null
                                                   ? _appUser.ResourceString(choice == 1 ? spanResourceSingle : spanResourceMany)
                                                   : _mandator.ResourceString(choice == 1 ? spanResourceSingle : spanResourceMany)));
          }
          return result;
      }


      /// <summary>
      /// Only fixed-interval certifications carry these spans. The override span is validated first
      /// because the initial and alert spans are only valid while it is greater than 0.
      /// </summary>
      public void EnsureModelSpanValuesAreValid(ItemModel model)
      {
          if (model.CertificationType != Core.Enums.CertificationType.FixInterval)
              return;
          // With no override span, the dependent initial and alert spans are cleared before
          // validation.
          if (model.StatusOverrideSpanMonths.GetValueOrDefault() == 0)
          {
              model.StatusOverrideInitialSpanMonths = null;
              model.StatusOverrideAlertSpanMonths = null;
          }
          // GetValidSpanValue returns int, so from here on the override span is never null and 0
          // means none.
          model.StatusOverrideSpanMonths = GetValidSpanValue(_mandator.StatusOverrideSpanChoiceMonths, model.StatusOverrideSpanMonths, StatusOverrideAvailable);
          model.StatusOverrideInitialSpanMonths = GetValidSpanValue(_mandator.StatusOverrideInitialChoiceMonths, model.StatusOverrideInitialSpanMonths,
                                                                    StatusOverrideInitialAvailable && model.StatusOverrideSpanMonths > 0);
          int? maxAlertSpan = StatusOverrideAlertMaxChoice(model.StatusOverrideSpanMonths, model.StatusOverrideInitialSpanMonths);
          // StatusOverrideAlertAvailable guarantees the alert choice list is non-null before Where
          // runs on it.
          if (StatusOverrideAlertAvailable && maxAlertSpan != null)
              model.StatusOverrideAlertSpanMonths = GetValidSpanValue(_mandator.StatusOverrideAlertChoiceMonths.Where(span => span <= maxAlertSpan).ToList(),
                                                                      model.StatusOverrideAlertSpanMonths,
                                                                      StatusOverrideAlertAvailable && model.StatusOverrideSpanMonths > 0);
          else
              model.StatusOverrideAlertSpanMonths = null;
          // With a 1-month first alert, a 4-week second alert is lowered to 3 weeks. Other
          // combinations are left unchanged.
          if (model.StatusOverrideAlertSpanMonths != null && model.StatusOverrideAlertSpanMonths.Value == 1 &&
              model.StatusOverride2ndAlertSpanWeeks != null && model.StatusOverride2ndAlertSpanWeeks.Value == 4)
              model.StatusOverride2ndAlertSpanWeeks = 3;

          model.RequalificationSpanMonths = GetValidSpanValue(_mandator.RequalificationSpanMonths, model.RequalificationSpanMonths, NewEducationTimeAvailable);
      }

  }
}
