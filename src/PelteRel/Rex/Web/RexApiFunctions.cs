/*
 * Declares the JSON shapes that Newtonsoft.Json binds Rex API responses to. Each property maps to
 * its response key through JsonProperty, and related resources sit under "_links" as href or
 * href/templated objects. The classes only hold data; they are filled by deserialization, such as
 * the JsonConvert.DeserializeObject<T> call in RexRequestController.OnRequestResponse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;
using PelteRel.Rex.Web;

namespace PelteRel.Rex.Web
{
	/// <summary>
	/// One class covers two embedded shapes, the simulation fields and the reference field Project;
	/// keys missing from a given response leave their properties null.
	/// </summary>
	public class Embedded
	{
		// Simulation
		[JsonProperty("parentReference")]
		public ParentReference ParentReference { get; set; }
		[JsonProperty("childReferences")]
		public RexReferenceMetaDataV2[] ChildReferences { get; set; }
		[JsonProperty("projectFiles")]
		public ProjectFile[] ProjectFiles { get; set; }

		// Reference
		[JsonProperty("project")]
		public Project Project { get; set; }
	}

	/// <summary>
	/// RootReference binds a JSON boolean, so a missing key leaves it false.
	/// </summary>
	public class ParentReference
	{
		[JsonProperty("rootReference")]
		public bool RootReference { get; set; }
		[JsonProperty("key")]
		public string Key { get; set; }
		[JsonProperty("_links")]
		public ParentReferenceLinks Links { get; set; }
	}

	public class ParentReferenceLinks
	{
		[JsonProperty("self")]
		public ReferenceLinkTemplated Self { get; set; }
		[JsonProperty("project")]
		public ReferenceLinkTemplated Project { get; set; }
		[JsonProperty("parentReference")]
		public ReferenceLinkTemplated ParentReference { get; set; }
		[JsonProperty("childReferences")]
		public ReferenceLinkTemplated ChildReferences { get; set; }
		[JsonProperty("projectFiles")]
		public ReferenceLinkTemplated ProjectFiles { get; set; }
	}

	/// <summary>
	/// Shared href/templated pair; when Templated is true the Href may end in a suffix such as
	/// "{?projection}", which the request methods in RexRequestController remove from every URL
	/// before sending.
	/// </summary>
	public class ReferenceLinkTemplated
	{
		[JsonProperty("href")]
		public string Href { get; set; }
		[JsonProperty("templated")]
		public bool Templated { get; set; }
	}

	public class Project
	{
		[JsonProperty("owner")]
		public string Owner { get; set; }
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("_links")]
		public ProjectLinks Links { get; set; }
	}

	// Reference
	public class ReferenceSelf
	{
		[JsonProperty("href")]
		public string Href { get; set; }
	}


	/// <summary>
	/// Scale is a single float rather than a vector, so only a uniform factor is carried; Rotation
	/// and Position bind as nested objects.
	/// </summary>
	public class FileTransformation
	{
		[JsonProperty("rotation")]
		public Rotation Rotation { get; set; }
		[JsonProperty("position")]
		public Position Position { get; set; }
		[JsonProperty("scale")]
		public float Scale { get; set; }
	}

	/// <summary>
	/// Same link set as ParentReferenceLinks plus rexReference, except that Self binds only href
	/// through ReferenceSelf.
	/// </summary>
	public class RexReferenceV2Links
	{
		[JsonProperty("self")]
		public ReferenceSelf Self { get; set; }
		[JsonProperty("rexReference")]
		public ReferenceLinkTemplated RexReference { get; set; }
		[JsonProperty("project")]
		public ReferenceLinkTemplated Project { get; set; }
		[JsonProperty("parentReference")]
		public ReferenceLinkTemplated ParentReference { get; set; }
		[JsonProperty("childReferences")]
		public ReferenceLinkTemplated ChildReferences { get; set; }
		[JsonProperty("projectFiles")]
		public ReferenceLinkTemplated ProjectFiles { get; set; }
	}

	/// <summary>
	/// Same rotation and position pair as FileTransformation, without a scale.
	/// </summary>
	public class ReferenceTransformation
	{
		[JsonProperty("rotation")]
		public Rotation Rotation { get; set; }
		[JsonProperty("position")]
		public Position Position { get; set; }
	}

	// Simulation
	public class RexSimulationV2
	{
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("owner")]
		public string Owner { get; set; }
		[JsonProperty("tagLine")]
		public string TagLine { get; set; }
		[JsonProperty("description")]
		public string Description { get; set; }
		[JsonProperty("_embedded")]
		public ProjectEmbedded Embedded { get; set; }
		[JsonProperty("_links")]
		public RexSimulationV2Links Links { get; set; }
	}

	public class CrowdSimRun
	{
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("_links")]
		public CrowdSimRunLinks Links { get; set; }
	}

	public class CrowdSimRunLinks
	{
		/// <summary>
		/// Self uses CrowdSim so its templated flag is bound; the other entries use CrowdDownload,
		/// which binds href alone.
		/// </summary>
		[JsonProperty("self")]
		public CrowdSim Self { get; set; }
		[JsonProperty("crowdSim")]
		public CrowdDownload CrowdSim { get; set; }
		[JsonProperty("crowdSimTimeMarkers")]
		public CrowdDownload CrowdSimTimeMarkers { get; set; }
		/// <summary>
		/// Keys containing a dot, like this one and crowd.upload and crowd.download below, cannot
		/// be C# identifiers, so JsonProperty supplies the exact key.
		/// </summary>
		[JsonProperty("simulation.download")]
		public CrowdDownload SimulationDownload { get; set; }
	}

	public class CrowdDownload
	{
		[JsonProperty("href")]
		public string Href { get; set; }
	}

	public class CrowdSim
	{
		[JsonProperty("href")]
		public string Href { get; set; }
		[JsonProperty("templated")]
		public bool Templated { get; set; }
	}

	/// <summary>
	/// Here Self is a CrowdDownload (href only), while CrowdSim keeps the templated flag.
	/// </summary>
	public class RexSimulationV2Links
	{
		[JsonProperty("self")]
		public CrowdDownload Self { get; set; }
		[JsonProperty("crowdSim")]
		public CrowdSim CrowdSim { get; set; }
		[JsonProperty("crowd.upload")]
		public CrowdDownload CrowdUpload { get; set; }
		[JsonProperty("crowd.download")]
		public CrowdDownload CrowdDownload { get; set; }
		[JsonProperty("model")]
		public CrowdDownload Model { get; set; }
		[JsonProperty("crowdSimRuns")]
		public CrowdDownload CrowdSimRuns { get; set; }
	}

	public class RexUserDetailsV2
	{
		[JsonProperty("company")]
		public string Company { get; set; }
		[JsonProperty("email")]
		public string Email { get; set; }
		[JsonProperty("firstName")]
		public string FirstName { get; set; }
		[JsonProperty("lastName")]
		public string LastName { get; set; }
		[JsonProperty("_links")]
		public Links Links { get; set; }
		[JsonProperty("phone")]
		public string Phone { get; set; }
		/// <summary>
		/// Null rather than empty when the response has no roles key.
		/// </summary>
		[JsonProperty("roles")]
		public string[] Roles { get; set; }
		[JsonProperty("userId")]
		public string UserId { get; set; }
		[JsonProperty("username")]
		public string Username { get; set; }
	}

	/// <summary>
	/// Every entry is a Clients object, so each link binds only its href.
	/// </summary>
	public class Links
	{
		[JsonProperty("clients")]
		public Clients Clients { get; set; }
		[JsonProperty("self")]
		public Clients Self { get; set; }
		[JsonProperty("user")]
		public Clients User { get; set; }
		[JsonProperty("userConnections")]
		public Clients UserConnections { get; set; }
		[JsonProperty("userLicenses")]
		public Clients UserLicenses { get; set; }
	}

	public class Clients
	{
		[JsonProperty("href")]
		public string Href { get; set; }
	}
}
