using System;
using System.Runtime.InteropServices;

namespace Veldabex.Core.Globals
{
  /// <summary>
  /// A server configured in the database (tblServers), addressed by its type and location.
  /// </summary>
  /// <seealso cref="Veldabex.BizObjects.BOServer"/>
  [Serializable]
  [ComVisible(true)]
  public class VeldabexServer
  {
    /// <summary>
    /// Kind of server. Values below zero are not stored in the database.
    /// </summary>
    public enum ServerType
    {
      UNDEFINED = -1
    }

    public VeldabexServer(Guid id, ServerType type, string location, string url, string unc, string description, string uncReplication)
    {
      Id = id;
      Type = type;
      Location = location;
      Url = url;
      Unc = unc;
      Description = description;
      UncReplication = uncReplication;
    }

    public Guid Id { get; set; }

    public ServerType Type { get; private set; }

    public string Location { get; private set; }

    public string Url { get; private set; }

    public string Unc { get; private set; }

    public string Description { get; private set; }

    public string UncReplication { get; private set; }

    public override string ToString()
    {
      return string.Format("{0} ({1}, {2})", Description, Type, Url);
    }
  }
}
