/*
 * Describes a single model as returned by the Rex web API, for reading with Newtonsoft.Json.
 * Besides audit fields and descriptive text, a model has a position (X, Y), an orientation and an
 * area. It also has an _embedded block with related records and an _links block with one href per
 * related action or resource. ProjectEmbedded is shared with the project types and lists every
 * collection any of these responses may embed. A given response fills only the collections it
 * contains and leaves the rest null. Timestamps stay strings and are not parsed here.
 */
using Newtonsoft.Json;
using System;

namespace PelteRel.Rex.Web
{
    /// <summary>
    /// v2 Model
    /// </summary>
    [Serializable]
    public class RexModelV2
    {
        [JsonProperty("dateCreated")]
        public string DateCreated { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("lastUpdated")]
        public string LastUpdated { get; set; }

        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("tagLine")]
        public string TagLine { get; set; }

        [JsonProperty("area")]
        public long Area { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }

        [JsonProperty("orientation")]
        public long Orientation { get; set; }

        [JsonProperty("geometryLastModified")]
        public string GeometryLastModified { get; set; }

        [JsonProperty("_embedded")]
        public ProjectEmbedded Embedded { get; set; }

        [JsonProperty("_links")]
        public RexModelV2Links Links { get; set; }
    }

    /// <summary>
    /// Shared by RexModelV2, RexProjectV2 and RexProjectListV2; members absent from a response stay
    /// null, so callers must check them before iterating.
    /// </summary>
    public class ProjectEmbedded
    {
        [JsonProperty("modelAcls")]
        public ModelAcl[] ModelAcls { get; set; }

        [JsonProperty("projects")]
        public RexProjectMetaDataV2[] Projects { get; set; }

        [JsonProperty("rootRexReference")]
        public RexReferenceMetaDataV2 RootRexReference { get; set; }

        [JsonProperty("projectFiles")]
        public ProjectFile[] ProjectFiles { get; set; }

        [JsonProperty("rexReferences")]
        public RexReferenceMetaDataV2[] RexReferences { get; set; }

        [JsonProperty("crowdSimRuns")]
        public CrowdSimRun[] CrowdSimRuns { get; set; }
    }

    /// <summary>
    /// One access entry for the model: the user it applies to and whether reading and writing are
    /// allowed.
    /// </summary>
    public class ModelAcl
    {
        [JsonProperty("aclUser")]
        public string AclUser { get; set; }

        [JsonProperty("readPermitted")]
        public bool ReadPermitted { get; set; }

        [JsonProperty("writePermitted")]
        public bool WritePermitted { get; set; }

        [JsonProperty("_links")]
        public ModelAclLinks Links { get; set; }
    }

    /// <summary>
    /// The class names do not describe these fields: Self uses the templated link shape Model, and
    /// Model uses the plain href shape GeometryDownload.
    /// </summary>
    public class ModelAclLinks
    {
        [JsonProperty("self")]
        public Model Self { get; set; }

        [JsonProperty("model")]
        public GeometryDownload Model { get; set; }
    }

    /// <summary>
    /// Plain single-href link shape, reused for most links in this file whatever their relation.
    /// </summary>
    public class GeometryDownload
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    /// <summary>
    /// Link shape that also carries the templated flag from the response.
    /// </summary>
    public class Model
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("templated")]
        public bool Templated { get; set; }
    }

    /// <summary>
    /// One entry per relation name in the model's _links object; dotted names such as
    /// geometry.upload are mapped explicitly because they are not valid identifiers.
    /// </summary>
    public class RexModelV2Links
    {
        [JsonProperty("self")]
        public GeometryDownload Self { get; set; }

        [JsonProperty("model")]
        public Model Model { get; set; }

        [JsonProperty("modelGroups")]
        public GeometryDownload ModelGroups { get; set; }

        [JsonProperty("modelGroups.remove")]
        public GeometryDownload ModelGroupsRemove { get; set; }

        [JsonProperty("modelFavorite")]
        public GeometryDownload ModelFavorite { get; set; }

        [JsonProperty("thumbnail.upload")]
        public GeometryDownload ThumbnailUpload { get; set; }

        [JsonProperty("thumbnail.download")]
        public GeometryDownload ThumbnailDownload { get; set; }

        [JsonProperty("geometry.upload")]
        public GeometryDownload GeometryUpload { get; set; }

        [JsonProperty("geometry.download")]
        public GeometryDownload GeometryDownload { get; set; }

        [JsonProperty("modelDocuments")]
        public GeometryDownload ModelDocuments { get; set; }

        [JsonProperty("modelPois")]
        public GeometryDownload ModelPois { get; set; }

        [JsonProperty("modelImages")]
        public GeometryDownload ModelImages { get; set; }

        [JsonProperty("modelAcls")]
        public GeometryDownload ModelAcls { get; set; }
    }
}
