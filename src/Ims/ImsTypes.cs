/*
 * Declares COM-visible enumerations and an interface for IMS package import: a serialization error
 * kind, a view that receives validation details and progress, and yes/no and location kinds for
 * two metadata schema versions.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Veldabex.Ims
{
    [ComVisible(true)]
    public enum IMSSerializationError
    {
        UnknownAttribute = 0,
        UnknownElement = 1,
        UnknownNode = 2,
        UnreferencedObject = 3
    }
}

namespace Veldabex.Ims.Import
{
    [ComVisible(true)]
    public interface IValidationView
    {
        string Title { set; }
        string Description { set; }
        string Author { set; }
        string CreatedDate { set; }
        string Version { set; }
        string ManifestInformation { set; }
        int ProgressMax { get; set; }
        int ProgressValue { get; set; }
        string ProgressMessage { get; set; }
        int WarningCount { get; }
        int ErrorCount { get; }
        void AppendLogMessage(string msg);
        void AppendWarning(string warning);
        void AppendError(string error);
        void AppendError(Exception exc);
        /// <summary>
        /// Started, Progressed and Finished are separate calls, so a view can react to the start,
        /// to each step and to the end of validation.
        /// </summary>
        void Started();
        void Progressed();
        void Finished();
    }

    internal enum MetaVersion
    {
        v1p1 = 0,
        v1p2 = 1
    }
}

namespace Veldabex.Ims.Metadata.V1P1
{
    /// <summary>
    /// XmlRoot lets each enum be serialized as its own root element under the given name, with
    /// IsNullable false giving no xsi:nil form. The Welrodor namespace repeats these two types with
    /// the same names and values.
    /// </summary>
    [XmlRoot("copyrightandotherrestrictions", IsNullable = false)]
    [ComVisible(true)]
    public enum copyrightandotherrestrictionsType
    {
        yes = 0,
        no = 1
    }

    [XmlRoot("cost", IsNullable = false)]
    [ComVisible(true)]
    public enum costType
    {
        yes = 0,
        no = 1
    }
}

namespace Veldabex.Ims.Metadata.V1P2
{
    [XmlType]
    [ComVisible(true)]
    public enum locationTypeType
    {
        URI = 0,
        TEXT = 1
    }
}

namespace Veldabex.Ims.Metadata.Welrodor
{
    [XmlRoot("copyrightandotherrestrictions", IsNullable = false)]
    [ComVisible(true)]
    public enum copyrightandotherrestrictionsType
    {
        yes = 0,
        no = 1
    }

    [XmlRoot("cost", IsNullable = false)]
    [ComVisible(true)]
    public enum costType
    {
        yes = 0,
        no = 1
    }
}
