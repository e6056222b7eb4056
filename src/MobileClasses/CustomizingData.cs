/*
 * Carries one customizing entry for the mobile client: its name, title, hash, URL and data text,
 * all strings set by the main constructor or left null by the parameterless one.
 */
namespace Veldabex.MobileClasses
{
    public class CustomizingData
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Hash { get; set; }
        public string Url { get; set; }
        public string Data { get; set; }

        public CustomizingData(string name, string title, string hash, string url, string data)
        {
            Name = name;
            Title = title;
            Hash = hash;
            Url = url;
            Data = data;
        }

        public CustomizingData() { }
    }
}
