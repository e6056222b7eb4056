using System;
using Newtonsoft.Json;

namespace Veldabex.Core.DTO.Filters
{
    /// <summary>
    /// Object meant to be used for FilterItems output only, to reduce
    /// memory footprint when dealing with list of items before serialization.
    /// </summary>
    [Serializable]
    public class CustomItem<TIdType>
    {
        /// <summary>
        /// Serializers that set properties after construction use this constructor.
        /// </summary>
        public CustomItem() { }

        /// <summary>
        /// Json.NET calls this constructor, matching id, c and t to the JSON property names without
        /// regard to case.
        /// </summary>
        [JsonConstructor]
        public CustomItem(TIdType id, byte c, string t)
        {
            Id = id;
            C = c;
            T = t;
        }
        public TIdType Id { get; set; }
        public byte C { get; set; }
        public string T { get; set; }
    }

    /// <summary>
    /// Object meant to be used for FilterNodes output only, to reduce
    /// memory footprint when dealing with list of nodes before serialization.
    /// </summary>
    [Serializable]
    public class CustomNode<TIdType>
    {
        public CustomNode() { }

        /// <summary>
        /// Same constructor matching as CustomItem, for id, c, e and a.
        /// </summary>
        [JsonConstructor]
        public CustomNode(TIdType id, byte c, byte e, byte a)
        {
            Id = id;
            C = c;
            E = e;
            A = a;
        }
        public TIdType Id { get; set; }
        public byte C { get; set; }
        public byte E { get; set; }
        public byte A { get; set; }
    }

    /// <summary>
    /// The nullable fields keep "not set" distinct from 0.
    /// </summary>
    public class ReCertificationOverviewItem
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public int? CertificationType { get; set; }
        public int? CertYearlyStartYear { get; set; }
    }
}
