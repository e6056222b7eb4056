/*
 * Read-only pair of a forum's name and external name. The parameterless form sets both to empty
 * strings rather than null.
 */
namespace Veldabex.BizObjects.Mail.ContextData
{
    public class ForumData : IForumData
    {
        private string _name;
        private string _externalName;

        public ForumData()
        {
            _name = string.Empty;
            _externalName = string.Empty;
        }

        public ForumData(string name, string externalName)
        {
            _name = name;
            _externalName = externalName;
        }

        public string Name => _name;

        public string ExternalName => _externalName;
    }
}
