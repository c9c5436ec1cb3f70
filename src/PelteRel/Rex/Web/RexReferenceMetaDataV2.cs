/*
 * Shapes for a reference's postal address and for the reference summary embedded in model and
 * project responses. The summary holds whether it is the root reference, its key, and links to its
 * files, parent, children and project.
 */
using Newtonsoft.Json;

namespace PelteRel.Rex.Web
{
    public class Address
    {
        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }

        /// <summary>
        /// Typed as object, so whatever JSON value arrives for these address lines is kept without
        /// conversion; only the first line is read as a string.
        /// </summary>
        [JsonProperty("addressLine2")]
        public object AddressLine2 { get; set; }

        [JsonProperty("addressLine3")]
        public object AddressLine3 { get; set; }

        [JsonProperty("addressLine4")]
        public object AddressLine4 { get; set; }

        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }
    public class RexReferenceMetaDataV2
    {
        [JsonProperty("rootReference")]
        public bool RootReference { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("_links")]
        public RexReferenceLinks Links { get; set; }
    }

    /// <summary>
    /// Every link here uses the templated shape; when the response sends only an href, Templated
    /// keeps its default of false.
    /// </summary>
    public class RexReferenceLinks
    {
        [JsonProperty("self")]
        public ProjectLinkTemplated Self { get; set; }

        [JsonProperty("projectFiles")]
        public ProjectLinkTemplated ProjectFiles { get; set; }

        [JsonProperty("childReferences")]
        public ProjectLinkTemplated ChildReferences { get; set; }

        [JsonProperty("parentReference")]
        public ProjectLinkTemplated ParentReference { get; set; }

        [JsonProperty("project")]
        public ProjectLinkTemplated Project { get; set; }
    }


}
