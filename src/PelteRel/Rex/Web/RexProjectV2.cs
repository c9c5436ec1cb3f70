/*
 * Describes a full project as returned by the Rex web API and can reduce it to
 * RexProjectMetaDataV2, the entry shape used in project lists.
 */
using Newtonsoft.Json;
using System;

namespace PelteRel.Rex.Web
{
    public class RexProjectV2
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

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("_embedded")]
        public ProjectEmbedded Embedded { get; set; }

        [JsonProperty("_links")]
        public RexProjectV2Links Links { get; set; }

        /// <summary>
        /// Requires Links to be non-null. The templated links are assigned by reference, so the
        /// result shares those objects with this project. Self and ThumbnailDownload become new
        /// ProjectListSelf wrappers because the types differ. A missing source link gives a wrapper
        /// whose Href is null, not a null link. Apart from the links, only the name and owner are
        /// carried over.
        /// </summary>
        public RexProjectMetaDataV2 GetProjectMetadata()
        {
            RexProjectMetaDataV2 result = new RexProjectMetaDataV2();
            result.Links = new ProjectLinks
            {
                Project = Links.Project,
                ProjectAcls = Links.ProjectAcls,
                ProjectFiles = Links.ProjectFiles,
                RexReferences = Links.RexReferences,
                RootRexReference = Links.RootRexReference,
                Self = new ProjectListSelf { Href = Links.Self?.Href },
                ThumbnailDownload = new ProjectListSelf { Href = Links.ThumbnailDownload?.Href }
            };
            result.Name = Name;
            result.Owner = Owner;
            return result;
        }
    }
}
