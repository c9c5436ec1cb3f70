/*
 * Data shape for a campaign returned by the Rex web API, read with Newtonsoft.Json: a description,
 * a code and a set of named links, each wrapping a single href.
 */
using Newtonsoft.Json;

namespace PelteRel.Rex.Web
{
    public class RexCampaignV2
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("_links")]
        public CampaignLinks Links { get; set; }

        [JsonProperty("rexCode")]
        public string RexCode { get; set; }
    }

    /// <summary>
    /// Each property maps one relation name in the _links object to its link.
    /// </summary>
    public class CampaignLinks
    {
        [JsonProperty("campaign")]
        public CampaignLink Campaign { get; set; }

        [JsonProperty("campaignModel")]
        public CampaignLink CampaignModel { get; set; }

        [JsonProperty("model")]
        public CampaignLink Model { get; set; }

        [JsonProperty("self")]
        public CampaignLink Self { get; set; }
    }

    public class CampaignLink
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
