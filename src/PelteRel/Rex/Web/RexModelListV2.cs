/*
 * Describes one page of a paged model list from the Rex web API, as Newtonsoft.Json reads it.
 * RexModelListV2 holds the models under _embedded, a self link and the paging counters. Each model
 * entry carries its name, owner and area, plus links to related resources such as its geometry,
 * thumbnail, documents and access entries.
 */
using System;
using Newtonsoft.Json;

namespace PelteRel.Rex.Web
{
    /// <summary>
    /// v2 Model
    /// </summary>
    [Serializable]
    public class RexModelListV2
    {
        [JsonProperty("_embedded")]
        public ModelEmbedded Embedded;

        [JsonProperty("_links")]
        public LinksDefinition Links;

        [JsonProperty("page")]
        public PageDefinition Page;
    }

    [Serializable]
    public class PageDefinition
    {
        /// <summary>
        /// These properties have no JsonProperty attributes, so the JSON keys are matched against
        /// the property names as written.
        /// </summary>
        public int size { get; set; }
        public int totalElements { get; set; }
        public int totalPages { get; set; }
        public int number { get; set; }
    }

    public class LinksDefinition
    {
        [JsonProperty("self")]
        public RexModelListLink Self;
    }

    public class ModelEmbedded
    {
        [JsonProperty("models")]
        public RexModelMetaDataV2[] Models;
    }

    public class RexModelMetaDataV2
    {
        [JsonProperty("area")]
        public long Area;

        [JsonProperty("_links")]
        public LinksDefinitionModel Links;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("owner")]
        public string Owner;
    }

    public class LinksDefinitionModel
    {
        /// <summary>
        /// Keys containing dots cannot be C# identifiers, so these links are mapped by explicit
        /// JSON name.
        /// </summary>
        [JsonProperty("geometry.download")]
        public RexModelListLink GeometryDownload;

        [JsonProperty("model")]
        public RexModelListLinkTemplated Model;

        [JsonProperty("modelAcls")]
        public RexModelListLink ModelAcls;

        [JsonProperty("modelDocuments")]
        public RexModelListLink ModelDocuments;

        [JsonProperty("modelGroups")]
        public RexModelListLink ModelGroups;

        [JsonProperty("modelImages")]
        public RexModelListLink ModelImages;

        [JsonProperty("modelPois")]
        public RexModelListLink ModelPois;

        [JsonProperty("self")]
        public RexModelListLink Self;

        [JsonProperty("thumbnail.download")]
        public RexModelListLink ThumbnailDownload;
    }

    public class RexModelListLinkTemplated
    {
        [JsonProperty("href")]
        public string Href;

        /// <summary>
        /// Carried straight from the response next to Href; nothing in this type expands or checks
        /// the href.
        /// </summary>
        [JsonProperty("templated")]
        public bool Templated;
    }

    public class RexModelListLink
    {
        [JsonProperty("href")]
        public string Href;
    }
}
