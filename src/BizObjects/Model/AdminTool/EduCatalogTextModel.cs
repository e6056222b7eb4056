/*
 * Holds one education-catalog text per mandator language, keyed by language id, for the path given
 * at construction. Loading fills the map from BOText and then clears change tracking. Saving
 * writes each custom text, or physically deletes the stored text when that language uses the
 * standard text, and then clears change tracking again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Veldabex.BizObjects;
using Veldabex.Web.Model.AdminTool;

namespace Veldabex.BizObjects.Model.AdminTool;

[Serializable]
[System.Runtime.InteropServices.ComVisible(true)]
public class EduCatalogTextModel : AbstractModelBase<int>, INotifyChange
{
    private readonly string _currentPath;
    private Dictionary<int, LanguageText> _languageTexts = new Dictionary<int, LanguageText>();


    public Dictionary<int, LanguageText> LanguageTexts
    {
        get { return _languageTexts; }
    }

    private EduCatalogTextModel()
    {}

    public EduCatalogTextModel(string currentPath)
    {
        _currentPath = currentPath;
    }

    protected override void LoadDataFromDatabase(AppUser currentUser)
    {
        _languageTexts.Clear();
        foreach (int langId in currentUser.Mandator.Languages)
        {
            string text = BOText.GetText(BOText.TextType.EducationCatalogText, currentUser.MandantId, langId, _currentPath);
            // An empty or missing stored text marks the language as using the standard text. The
            // entry is given this model.
            _languageTexts[langId] = new LanguageText(this) { UsesStandardText = string.IsNullOrEmpty(text), Text = text };
        }

        ResetChanges();
    }


    protected override void SaveDataToDatabase(AppUser currentUser)
    {
        foreach (KeyValuePair<int, LanguageText> kvp in _languageTexts)
        {
            // A custom text that is empty is still saved, as a paragraph of two non-breaking
            // spaces, with the last argument set to true.
            if (!kvp.Value.UsesStandardText)
                BOText.SaveText(BOText.TextType.EducationCatalogText, currentUser.MandantId, kvp.Key, string.IsNullOrEmpty(kvp.Value.Text) ? "<p>&nbsp;&nbsp;</p>" : kvp.Value.Text, _currentPath, string.IsNullOrEmpty(kvp.Value.Text));
            else
                BOText.DeleteTextPhysical(BOText.TextType.EducationCatalogText, currentUser.MandantId, kvp.Key);
        }

        ResetChanges();
    }

    /// <summary>
    /// Explicit implementation, reachable only through an INotifyChange reference; it routes to the
    /// base change tracking.
    /// </summary>
    void INotifyChange.NotifyChange()
    { 
        ChangeDetected();
    }
}
