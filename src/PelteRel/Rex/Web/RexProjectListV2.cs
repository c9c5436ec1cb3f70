/*
 * Describes a paged list of projects from the Rex web API, together with the link and file shapes
 * that projects share. RexProjectListV2 reuses ProjectEmbedded from the model types for its
 * entries. Each RexProjectMetaDataV2 entry carries an owner, a name and a ProjectLinks set.
 * RexProjectV2Links is the richer link set of a full project, and RexProjectV2.GetProjectMetadata
 * copies from it into ProjectLinks to turn a full project into a list entry. Page keeps its
 * counters as long, unlike the int-based PageDefinition used for model lists.
 */
using System;
using Newtonsoft.Json;

namespace PelteRel.Rex.Web
{
    [Serializable]
    public class RexProjectListV2
    {
        /// <summary>
        /// Explicit parameterless constructor that leaves every property null until Newtonsoft.Json
        /// fills it.
        /// </summary>
        public RexProjectListV2()
        {
        }

        [JsonProperty("_embedded")]
        public ProjectEmbedded Embedded { get; set; }

        [JsonProperty("_links")]
        public RexProjectListV2Links Links { get; set; }

        [JsonProperty("page")]
        public Page Page { get; set; }
    }

    public class RexProjectMetaDataV2
    {
        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("_links")]
        public ProjectLinks Links { get; set; }
    }

    public class ProjectLinks
    {
        [JsonProperty("self")]
        public ProjectListSelf Self { get; set; }

        [JsonProperty("project")]
        public ProjectLinkTemplated Project { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore skips a JSON null on reading, leaving the property null, and
        /// omits the key on writing when the value is null.
        /// </summary>
        [JsonProperty("thumbnail.download", NullValueHandling = NullValueHandling.Ignore)]
        public ProjectListSelf ThumbnailDownload { get; set; }

        [JsonProperty("rootRexReference")]
        public ProjectLinkTemplated RootRexReference { get; set; }

        [JsonProperty("rexReferences")]
        public ProjectLinkTemplated RexReferences { get; set; }

        [JsonProperty("projectAcls")]
        public ProjectLinkTemplated ProjectAcls { get; set; }

        [JsonProperty("projectFiles")]
        public ProjectLinkTemplated ProjectFiles { get; set; }
    }

    public class ProjectListSelf
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    public class RexProjectListV2Links
    {
        [JsonProperty("self")]
        public ProjectListSelf Self { get; set; }
    }

    /// <summary>
    /// Paging counters for a list response, read straight from its page object.
    /// </summary>
    public class Page
    {
        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("totalElements")]
        public long TotalElements { get; set; }

        [JsonProperty("totalPages")]
        public long TotalPages { get; set; }

        [JsonProperty("number")]
        public long Number { get; set; }
    }

    /// <summary>
    /// A file attached to a project: its name, type, size and last-modified time as received, plus
    /// links to its reference and project and a download href.
    /// </summary>
    public class ProjectFile
    {
        [JsonProperty("lastModified")]
        public string LastModified { get; set; }

        [JsonProperty("fileSize")]
        public long FileSize { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("_links")]
        public ProjectFileLinks Links { get; set; }
    }

    public class ProjectFileLinks
    {
        [JsonProperty("self")]
        public ProjectLinkTemplated Self { get; set; }

        [JsonProperty("rexReference")]
        public ProjectLinkTemplated RexReference { get; set; }

        [JsonProperty("project")]
        public ProjectLinkTemplated Project { get; set; }

        /// <summary>
        /// The download link uses the plain href shape ProjectFavorite, despite that class's name.
        /// </summary>
        [JsonProperty("file.download")]
        public ProjectFavorite FileDownload { get; set; }
    }

    /// <summary>
    /// Plain single-href link shape, reused for several unrelated relations.
    /// </summary>
    public class ProjectFavorite
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    public class ProjectLinkTemplated
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("templated")]
        public bool Templated { get; set; }
    }

    /// <summary>
    /// Link set of a full project. Self and ThumbnailDownload use ProjectFavorite here but
    /// ProjectListSelf in ProjectLinks, which is why GetProjectMetadata rebuilds those two instead
    /// of assigning them.
    /// </summary>
    public class RexProjectV2Links
    {
        [JsonProperty("self")]
        public ProjectFavorite Self { get; set; }

        [JsonProperty("project")]
        public ProjectLinkTemplated Project { get; set; }

        [JsonProperty("thumbnail.upload")]
        public ProjectFavorite ThumbnailUpload { get; set; }

        [JsonProperty("thumbnail.download")]
        public ProjectFavorite ThumbnailDownload { get; set; }

        [JsonProperty("projectFavorite")]
        public ProjectFavorite ProjectFavorite { get; set; }

        [JsonProperty("rootRexReference")]
        public ProjectLinkTemplated RootRexReference { get; set; }

        [JsonProperty("rexReferences")]
        public ProjectLinkTemplated RexReferences { get; set; }

        [JsonProperty("projectAcls")]
        public ProjectLinkTemplated ProjectAcls { get; set; }

        [JsonProperty("projectFiles")]
        public ProjectLinkTemplated ProjectFiles { get; set; }
    }
}
