/*
 * Holds localized texts for the mobile client: each named entry lists its text per language, and
 * the container starts with an empty list.
 */
using System.Collections.Generic;

namespace Veldabex.MobileClasses
{
    public class TextRessourceEntry
    {
        public string Name { get; set; }
        public List<LanguageEntry> Value { get; set; }

    }

    public class LanguageEntry
    {
        public string Language { get; set; }

        public string Text { get; set; }
    }

    public class TextRessource
    {
        public List<TextRessourceEntry> Ressource { get; set; }


        public TextRessource()
        {
            Ressource = new List<TextRessourceEntry>();
        }
    }
}
