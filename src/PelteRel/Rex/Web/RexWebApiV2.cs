/*
 * Wraps a REST service for a Unity app: it obtains access tokens through several OAuth-style grant
 * types, then reads campaigns, models, projects, references and user details as JSON or raw bytes,
 * and writes reference changes back with PUT. Network requests go through a RexRequestController
 * component created on its own GameObject, with a RexConnectionChecker on the same object.
 * Successful token responses set UserAuthToken and IsLoggedIn together, and the resource methods
 * check that state before any request is built. Multi-step reads are chained with
 * AddNestedWebRequest, each step passing a failed response straight to the caller's callback.
 * Offline reads can fall back to a JSON file cache, and downloads can be served from and stored in
 * a separate project file cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace PelteRel.Rex.Web
{
	public class RexWebApiV2 : IRexRestEndpointAuthentication, IRexRestEndpointCampaign, IRexRestEndpointModel,
		IRexRestEndpointProject, IRexRestEndpointReference, IRexRestEnpointUser
	{
		/// <summary>
		/// Signature of OnAuthenticationError, which is raised only when a refresh-token login
		/// comes back with a response code other than OK.
		/// </summary>
		public delegate void OnAuthenticationErrorDelegate(string message);

		#region Variables

		/// <summary>
		/// Holds the client secrets keyed by environment; GetClientSecret picks the entry from the
		/// host found in RexBaseUrl.
		/// </summary>
		private Dictionary<string, string> ClientSecret;

		private const string RexAuthEndpoint = "/oauth/token";

		// Rex API authentications
		private const string AuthenticationTypeBasic = "Basic";
		/// <summary>
		/// Lower-case scheme name placed in front of the access token by
		/// GetAuthHeaderValueBearerToken for every resource GET and PUT.
		/// </summary>
		private const string AuthenticationTypeBearer = "bearer";

		/// <summary>
		/// The grant type constants are sent as the grant_type form field to the token endpoint;
		/// two of them also serve as form field names.
		/// </summary>
		private const string GrantTypePassword = "password";
		private const string GrantTypeSocial = "rex_social_token";
		private const string GrantTypeClientCredentials = "client_credentials";
		private const string GrantTypeRefreshToken = "refresh_token";
		private const string ClientId = "rex-mobile";
		/// <summary>
		/// Chooses the secret by checking RexBaseUrl for three host substrings in order and passing
		/// the matching ClientSecret entry through the Security helper; a base URL that matches
		/// none gives null, which GetAuthHeader then encodes as an empty password.
		/// </summary>
		private string GetClientSecret()
		{
			if (RexBaseUrl.Contains("api.service.example"))
			{
				return Security.DeobfuscateText(ClientSecret["cmV4"]);
			}
			else if (RexBaseUrl.Contains("api-staging.service.example"))
			{
				return Security.DeobfuscateText(ClientSecret["cmV4LXN0YWdpbmc="]);
			}
			else if (RexBaseUrl.Contains("api-dev.service.example"))
			{
				return Security.DeobfuscateText(ClientSecret["cmV4LWRldg=="]);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Applied only to the refresh-token request; the other login requests leave the timeout at
		/// its default.
		/// </summary>
		private const int TimeoutAuth = 15; // In seconds

		#region Models

		private const string RexModelEndPoint =
			"/rex-gateway/api/v2/models";

		/// <summary>
		/// The %NAME% placeholders are filled in by GetModelList with the user id, page size,
		/// filter flags and sort settings.
		/// </summary>
		private const string RexModelSearchEndPoint =
			"/rex-gateway/api/v2/models/search/findAllFiltered?user=%USER_ID%&size=%PAGE_SIZE%&isOwnedBy=%OWNED_BY%&isReadSharedTo=%READ_SHARED%&isWriteSharedTo=%WRITE_SHARED%&sort=%SORT_FIELD%,%SORT_MODE%";

		#endregion

		#region Projects

		private const string RexProjectEndPoint =
			"/rex-gateway/api/v2/projects";

		private const string RexProjectSearchEndPoint =
			"/rex-gateway/api/v2/projects/search/findAllFiltered?user=%USER_ID%&size=%PAGE_SIZE%&isOwnedBy=%OWNED_BY%&isReadSharedTo=%READ_SHARED%&isWriteSharedTo=%WRITE_SHARED%&sort=%SORT_FIELD%,%SORT_MODE%";

		#endregion

		#region References

		private const string RexReferenceEndPoint =
			"/rex-gateway/api/v2/rexReferences";

		#endregion

		#region UserDetails

		private const string RexUserDetailsEndpoint =
			"/rex-gateway/api/v2/users/current";

		#endregion

		// Rex API paths & endpoints
		private const string RexRestApiPath = "/rex-gateway/api/v2";
		/// <summary>
		/// Used only in the Basic-auth headers of token requests, whose bodies are WWWForm fields.
		/// </summary>
		private const string ContentType = "application/x-www-form-urlencoded";

		public event OnAuthenticationErrorDelegate OnAuthenticationError;

		/// <summary>
		/// Applied to every GET and PUT built by GetRexResource and PutRexResource.
		/// </summary>
		public float RequestTimeout { get; set; }

		public bool ProjectFileCachingEnabled { get; private set; }
		public FileCache ProjectFileCache { get; private set; }

		public bool JsonFileCachingEnabled { get; private set; }
		public FileCache JsonFileCache { get; private set; }

		public string RexBaseUrl { get; private set; }

		/// <summary>
		/// Set true only when a token response comes back OK; cleared by Logout and by any failed
		/// token response.
		/// </summary>
		public bool IsLoggedIn { get; private set; }

		public bool Closed { get; private set; }

		/// <summary>
		/// Read for the bearer header and for the user id in list queries, so it must be non-null
		/// whenever IsLoggedIn is true.
		/// </summary>
		public RexAccessTokenV2 UserAuthToken { get; private set; }

		public RexConnectionChecker ConnectionChecker { get; private set; }
		/// <summary>
		/// Ignores nulls when deserializing cached JSON in the offline path of GetRexResource.
		/// </summary>
		public JsonSerializerSettings JsonSettings { get; }

		#endregion

		/// <summary>
		/// CreateRequestController must run before ConnectionChecker.Url is set, because that call
		/// creates the ConnectionChecker component.
		/// </summary>
		public RexWebApiV2(string baseUrl)
		{
			RexBaseUrl = baseUrl;
			JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
			CreateRequestController();
			ConnectionChecker.Url = baseUrl;
		}

		#region RequestController

		private RexRequestController requestController;

		private void CreateRequestController()
		{
			// The base URL goes into the GameObject name so controllers for different servers can
			// be told apart in the scene.
			var controllerObject = new GameObject("RexRequestController(" + RexBaseUrl + ")");
			requestController = controllerObject.AddComponent<RexRequestController>();
			ConnectionChecker = controllerObject.AddComponent<RexConnectionChecker>();
			// Hands this instance to the controller, giving it access to the API's state and
			// callbacks.
			requestController.Initialize(this);
		}

		/// <summary>
		/// Logout runs first, so afterwards IsLoggedIn is false and GetRexResource and
		/// PutRexResource stop at their login checks instead of reaching the released controller.
		/// </summary>
		public void Close()
		{
			Closed = true;

			Logout();

			// Cleanup
			if (requestController != null)
			{
				requestController.RemoveFromScene();
			}

			requestController = null;
			RexBaseUrl = null;
		}

		#endregion

		#region File Caching

		public void SetupProjectFileCaching(float cacheSizeMB, string cacheDirectory, bool startEnabled = true)
		{
			// Replaces any earlier project cache; DownloadFile reads ProjectFileCache whenever
			// ProjectFileCachingEnabled is true, so this must be called before enabling it.
			ProjectFileCache = new FileCache(cacheSizeMB, cacheDirectory);
			ProjectFileCachingEnabled = startEnabled;
		}

		public void SetProjectFileCachingEnabled(bool enabled)
		{
			ProjectFileCachingEnabled = enabled;
		}

		public void SetupJsonFileCaching(string cacheDirectory, bool startEnabled = true)
		{
			// Creates the JSON cache with a size of zero; GetRexResource reads it only while
			// offline and only for non-byte results.
			JsonFileCache = new FileCache(0, cacheDirectory);
			JsonFileCachingEnabled = startEnabled;
			Debug.Log(cacheDirectory);
		}

		public void SetJsonFileCachingEnabled(bool enabled)
		{
			JsonFileCachingEnabled = enabled;
		}

		#endregion

		#region Authentication

		/// <summary>
		/// Clears the token along with the flag, so every resource call afterwards ends with
		/// NotLoggedIn until a new login succeeds.
		/// </summary>
		public void Logout()
		{
			IsLoggedIn = false;
			UserAuthToken = null;
		}

		/// <summary>
		/// Trades the stored refresh token for a new access token; the request's result is not
		/// returned, and the outcome shows only through UserAuthToken, IsLoggedIn and
		/// OnAuthenticationError.
		/// </summary>
		public void RefreshTokenLogin()
		{
			if (UserAuthToken == null)
			{
				throw new InvalidOperationException("An AuthToken is required in order to get an access token via refresh token!");					
			}
			
			WWWForm f = new WWWForm();
			f.AddField("grant_type", GrantTypeRefreshToken);
			// The field name and the grant type share the constant, so the form carries grant_type
			// and refresh_token fields.
			f.AddField(GrantTypeRefreshToken, UserAuthToken.RefreshToken);
			
			var headerFields = GetAuthHeader(ClientId, GetClientSecret());
			
			var req = new RexRequestParameters<RexAccessTokenV2>()
			{
				Url = RexBaseUrl + RexAuthEndpoint,
				OnResultCallback = RefreshTokenResultInternal(),
				FormBody = f,
				HeaderFields = headerFields,
				Timeout = TimeoutAuth,
				IsLoginRequest = true
			};
			
			requestController.HttpPostRequest<RexAccessTokenV2>(req);
		}
		
		// Login via special 'client_credentials' grant type

		public RexWebRequest AnonymousLogin(RexRequestResult<RexUserDetailsV2> OnResponse)
		{
			// Same client_credentials path as ClientCredentialsLogin, but with the built-in client
			// id and the environment's secret.
			return ClientCredentialsLogin(RexWebApiV2.ClientId, GetClientSecret(), OnResponse);
		}

		// Login via 'password' grant type
		public RexWebRequest UserLogin(string username, string password, RexRequestResult<RexUserDetailsV2> OnResponse)
		{
			WWWForm f = new WWWForm();
			f.AddField("grant_type", GrantTypePassword);
			f.AddField("username", username);
			// The password is sent under the field name given by GrantTypePassword, alongside
			// grant_type and username.
			f.AddField(GrantTypePassword, password);
			var headerFields = GetAuthHeader(ClientId, GetClientSecret());

			var req = new RexRequestParameters<RexAccessTokenV2>()
			{
				Url = RexBaseUrl + RexAuthEndpoint,
				OnResultCallback = AccessTokenResultInternal(OnResponse),
				FormBody = f,
				HeaderFields = headerFields,
				IsLoginRequest = true
			};

			return requestController.HttpPostRequest(req);
		}

		// Login via 'socialToken'
		public RexWebRequest SocialLogin(string socialToken, RexSocialLoginProvider provider, RexRequestResult<RexUserDetailsV2> OnResponse)
		{
			string providerId = String.Empty;
			// Only Facebook maps to a provider id; any other value throws before a request is
			// built, so no callback is invoked.
			switch (provider) {
				case RexSocialLoginProvider.Facebook: providerId = "facebook"; break;
				default: throw new InvalidOperationException("Invalid login provider");
			}

			WWWForm f = new WWWForm();
			f.AddField("grant_type", GrantTypeSocial);
			f.AddField("social_token", socialToken);
			f.AddField("provider_id", providerId);
			var headerFields = GetAuthHeader(ClientId, GetClientSecret());

			var req = new RexRequestParameters<RexAccessTokenV2>()
			{
				Url = RexBaseUrl + RexAuthEndpoint,
				OnResultCallback = AccessTokenResultInternal(OnResponse),
				FormBody = f,
				HeaderFields = headerFields,
				IsLoginRequest = true
			};

			return requestController.HttpPostRequest(req);
		}
		
		// Login via 'client_credentials' grant type
		public RexWebRequest ClientCredentialsLogin(string clientID, string clientSecret, RexRequestResult<RexUserDetailsV2> OnResponse)
		{
			WWWForm f = new WWWForm();
			f.AddField("grant_type", GrantTypeClientCredentials);
			var headerFields = GetAuthHeader(clientID, clientSecret);

			var req = new RexRequestParameters<RexAccessTokenV2>()
			{
				Url = RexBaseUrl + RexAuthEndpoint,
				OnResultCallback = AccessTokenResultInternal(OnResponse),
				FormBody = f,
				HeaderFields = headerFields,
				IsLoginRequest = true
			};

			return requestController.HttpPostRequest(req);
		}
		
		// Private function for internal RexAccessToken receive handling with user requested callback routing

		private RexRequestResult<RexAccessTokenV2> AccessTokenResultInternal(RexRequestResult<RexUserDetailsV2> OnResponse)
		{
			// On OK the token is stored and IsLoggedIn set before GetUserDetails is chained,
			// because GetRexResource rejects the call while logged out and builds its bearer
			// header from UserAuthToken; the caller's callback therefore receives user details
			// rather than the token.
			return (rexWebRequest, token) =>
			{
				if (rexWebRequest.ResponseCode != RexApiResponseCode.OK)
				{
					IsLoggedIn = false;
					// A failed login reports to the caller with null details; the previous
					// UserAuthToken is left in place.
					OnResponse(rexWebRequest, null);
					return;
				}

				UserAuthToken = token;
				
				// Login has finished, notify refresh timer about new refresh interval.
				requestController.OnRefreshToken(token);
				
				IsLoggedIn = true;

				// Chain get user details
				rexWebRequest.AddNestedWebRequest(GetUserDetails(OnResponse));
			};
		}

		private RexRequestResult<RexAccessTokenV2> RefreshTokenResultInternal()
		{
			// A failed refresh raises OnAuthenticationError instead of a per-call callback.
			return (rexWebRequest, token) =>
			{
				if (rexWebRequest.ResponseCode != RexApiResponseCode.OK)
				{
					IsLoggedIn = false;
					OnAuthenticationError?.Invoke("Unable to refresh access token. Return code: " + rexWebRequest.ResponseCode);
					return;
				}

				// Unlike a login, a successful refresh chains no user details request and calls no
				// per-call callback.
				UserAuthToken = token;
				IsLoggedIn = true;
				requestController.OnRefreshToken(token);
			};
		}

		// Returns the header fields required for the Rex API authentication
		private static List<KeyValuePair<string, string>> GetAuthHeader(string authHeaderUser,
			string authHeaderPassword)
		{
			// Builds a Basic header from the UTF-8 bytes of "user:password" in Base64; for example
			// user a and password b give "a:b", sent as "Basic YTpi".
			var utf8 = new UTF8Encoding();
			var authHeaderPlain = authHeaderUser + ":" + authHeaderPassword;
			var authHeaderEncoded = utf8.GetBytes(authHeaderPlain);

			var headerFields = new List<KeyValuePair<string, string>>();

			headerFields.Add(new KeyValuePair<string, string>("Content-Type", ContentType));
			headerFields.Add(new KeyValuePair<string, string>("Authorization",
				AuthenticationTypeBasic + " " + Convert.ToBase64String(authHeaderEncoded)));

			return headerFields;
		}
		#endregion

		#region Campaigns
		
		public RexWebRequest GetCampaign(string campaignUrl, RexRequestResult<RexCampaignV2> OnResponse)
		{
			return GetRexResource<RexCampaignV2>(campaignUrl, OnResponse);
		}

		/// <summary>
		/// Follows the campaign's model link to the model metadata, then nests
		/// DownloadModelGeometry, so OnResponse gets either the geometry bytes or the first failing
		/// request with null.
		/// </summary>
		public RexWebRequest GetCampaignGeometry(
			RexCampaignV2 campaignData,
			RexRequestResult<byte[]> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null)
		{
			return GetRexResource<RexModelMetaDataV2>(
				campaignData.Links.Model.Href,
				(request, modelData) =>
				{
					if (request.ResponseCode != RexApiResponseCode.OK)
					{
						OnResponse(request, null);
					}
					else
					{
						// Nested request
						var modelGeometryDownloader = DownloadModelGeometry(modelData, OnResponse, OnProgress);
						request.AddNestedWebRequest(modelGeometryDownloader);
					}
				});
		}

		/// <summary>
		/// Adds one more hop in front: fetch the campaign by URL, then continue with the overload
		/// that takes campaign data.
		/// </summary>
		public RexWebRequest GetCampaignGeometry(
			string campaignUrl,
			RexRequestResult<byte[]> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null)
		{
			return GetCampaign(campaignUrl,
				(request, campaignData) =>
				{
					if (request.ResponseCode != RexApiResponseCode.OK)
					{
						OnResponse(request, null);
					}
					else
					{
						// Nested request
						var getCampaignGeometryRequest = GetCampaignGeometry(campaignData, OnResponse, OnProgress);
						request.AddNestedWebRequest(getCampaignGeometryRequest);
					}
				});
		}

		#endregion

		#region Models

		public RexWebRequest GetModel(string url, RexRequestResult<RexModelV2> OnResponse)
		{
			return GetRexResource(url, OnResponse);
		}

		/// <summary>
		/// Builds the URL from the base URL, the models endpoint and the id; id 42 gives base URL
		/// plus /rex-gateway/api/v2/models/42.
		/// </summary>
		public RexWebRequest GetModel(uint modelId, RexRequestResult<RexModelV2> OnResponse)
		{
			// Get single model
			return GetRexResource<RexModelV2>(RexBaseUrl + RexModelEndPoint + "/" + modelId, OnResponse);
		}

		/// <summary>
		/// A null modelData, Links or Self throws inside the try and becomes a NotFound request,
		/// reported through OnResponse at once and returned without any network call.
		/// </summary>
		public RexWebRequest GetModel(RexModelMetaDataV2 modelData, RexRequestResult<RexModelV2> OnResponse)
		{
			string url;
			try
			{
				url = modelData.Links.Self.Href;
			}
			catch (NullReferenceException)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			return GetRexResource(url, OnResponse);
		}

		public RexWebRequest GetModelList(RexRequestResult<RexModelListV2> OnResponse)
		{
			// This function shares the below function's behaviour
			return GetModelList(RexSearchFilter.All, OnResponse);
		}

		public RexWebRequest GetModelList(RexSearchFilter filter, RexRequestResult<RexModelListV2> OnResponse)
		{
			// This function shares the below function's behaviour
			return GetModelList(filter, RexSearchSortField.Name, RexSearchSortMode.Ascending, OnResponse);
		}

		public RexWebRequest GetModelList(RexSearchFilter filter, RexSearchSortField sortField,
			RexSearchSortMode sortMode, RexRequestResult<RexModelListV2> OnResponse)
		{
			// This function shares the below function's behaviour
			return GetModelList(filter, sortField, sortMode, DefaultPageSize, OnResponse);
		}

		/// <summary>
		/// Page size used by every list overload that does not take one.
		/// </summary>
		public const uint DefaultPageSize = 20u;

		public RexWebRequest GetModelList(RexSearchFilter filter, RexSearchSortField sortField, RexSearchSortMode sortMode,
			uint pageSize, RexRequestResult<RexModelListV2> OnResponse)
		{
			// Checked here as well as in GetRexResource because the query below reads
			// UserAuthToken.UserId, which Logout sets to null.
			if (!IsLoggedIn)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotLoggedIn);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			// Each flag of the filter is turned into its own URL value, so one filter fills the
			// three ownership and sharing parameters; a page size of 20 gives size=20.
			var customizedModelListPath = RexModelSearchEndPoint
				.Replace(PlaceholderUserId, UserAuthToken.UserId)
				.Replace(PlaceholderPageSize, pageSize.ToString())
				.Replace(PlaceholderOwnedBy, filter.GetUrlValue(RexSearchFilter.Owned))
				.Replace(PlaceholderReadShared, filter.GetUrlValue(RexSearchFilter.ReadShared))
				.Replace(PlaceholderWriteShared, filter.GetUrlValue(RexSearchFilter.WriteShared))
				.Replace(PlaceholderSortField, sortField.GetUrlValue())
				.Replace(PlaceholderSortMode, sortMode.GetUrlValue());

			return GetRexResource<RexModelListV2>(RexBaseUrl + customizedModelListPath, OnResponse);
		}

		private const string PlaceholderUserId = "%USER_ID%";
		private const string PlaceholderPageSize = "%PAGE_SIZE%";
		private const string PlaceholderOwnedBy = "%OWNED_BY%";
		private const string PlaceholderReadShared = "%READ_SHARED%";
		private const string PlaceholderWriteShared = "%WRITE_SHARED%";
		private const string PlaceholderSortField = "%SORT_FIELD%";
		private const string PlaceholderSortMode = "%SORT_MODE%";

		/// <summary>
		/// Reads the geometry link from the metadata, turning a missing link into NotFound, and
		/// leaves caching to DownloadFile.
		/// </summary>
		public RexWebRequest DownloadModelGeometry(
			RexModelMetaDataV2 modelData, RexRequestResult<byte[]> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null)
		{
			string url;
			try
			{
				url = modelData.Links.GeometryDownload.Href;
			}
			catch (NullReferenceException)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			return DownloadFile(url, OnResponse, OnProgress);
		}

		public RexWebRequest DownloadModelThumbnail(
			RexModelMetaDataV2 modelData, RexRequestResult<byte[]> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null)
		{
			string url;
			try
			{
				url = modelData.Links.ThumbnailDownload.Href;
			}
			catch (NullReferenceException)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			return DownloadFile(url, OnResponse, OnProgress);
		}

		#endregion

		#region Projects

		public RexWebRequest GetProject(string url, RexRequestResult<RexProjectV2> OnResponse)
		{
			return GetRexResource<RexProjectV2>(url, OnResponse);
		}

		public RexWebRequest GetProject(uint projectId, RexRequestResult<RexProjectV2> OnResponse)
		{
			// Get single project
			return GetRexResource<RexProjectV2>(RexBaseUrl + RexProjectEndPoint + "/" + projectId,
				OnResponse);
		}

		public RexWebRequest GetProject(RexProjectMetaDataV2 projectData, RexRequestResult<RexProjectV2> OnResponse)
		{
			string url;
			try
			{
				url = projectData.Links.Self.Href;
			}
			catch (NullReferenceException)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			return GetRexResource(url, OnResponse);
		}

		public RexWebRequest GetProjectList(RexRequestResult<RexProjectListV2> OnResponse)
		{
			// This function shares the below function's behaviour
			return GetProjectList(RexSearchFilter.All, OnResponse);
		}

		public RexWebRequest GetProjectList(RexSearchFilter filter, RexRequestResult<RexProjectListV2> OnResponse)
		{
			// This function shares the below function's behaviour
			return GetProjectList(filter, RexSearchSortField.Name, RexSearchSortMode.Ascending, OnResponse);
		}

		public RexWebRequest GetProjectList(RexSearchFilter filter, RexSearchSortField sortField,
			RexSearchSortMode sortMode, RexRequestResult<RexProjectListV2> OnResponse)
		{
			// This function shares the below function's behaviour
			return GetProjectList(filter, sortField, sortMode, DefaultPageSize, OnResponse);
		}


		/// <summary>
		/// Same flow as GetModelList, filling the projects search template instead of the models
		/// one.
		/// </summary>
		public RexWebRequest GetProjectList(RexSearchFilter filter, RexSearchSortField sortField, RexSearchSortMode sortMode,
			uint pageSize, RexRequestResult<RexProjectListV2> OnResponse)
		{
			if (!IsLoggedIn)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotLoggedIn);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			var customizedProjectListPath = RexProjectSearchEndPoint
				.Replace(PlaceholderUserId, UserAuthToken.UserId)
				.Replace(PlaceholderPageSize, pageSize.ToString())
				.Replace(PlaceholderOwnedBy, filter.GetUrlValue(RexSearchFilter.Owned))
				.Replace(PlaceholderReadShared, filter.GetUrlValue(RexSearchFilter.ReadShared))
				.Replace(PlaceholderWriteShared, filter.GetUrlValue(RexSearchFilter.WriteShared))
				.Replace(PlaceholderSortField, sortField.GetUrlValue())
				.Replace(PlaceholderSortMode, sortMode.GetUrlValue());

			return GetRexResource<RexProjectListV2>(RexBaseUrl + customizedProjectListPath, OnResponse);
		}

		public RexWebRequest DownloadProjectThumbnail(
			RexProjectMetaDataV2 projectData,
			RexRequestResult<byte[]> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null)
		{
			string url;
			try
			{
				url = projectData.Links.ThumbnailDownload.Href;
			}
			catch (NullReferenceException)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			return DownloadFile(url, OnResponse, OnProgress);
		}

		#endregion

		#region References

		public RexWebRequest GetReference(string url, RexRequestResult<RexReferenceV2> OnResponse)
		{
			return GetRexResource<RexReferenceV2>(url, OnResponse);
		}

		public RexWebRequest GetReference(uint referenceId, RexRequestResult<RexReferenceV2> OnResponse)
		{
			// Get single reference
			return GetRexResource<RexReferenceV2>(
				RexBaseUrl + RexReferenceEndPoint + "/" + referenceId, OnResponse);
		}

		public RexWebRequest GetReference(RexReferenceMetaDataV2 referenceData, RexRequestResult<RexReferenceV2> OnResponse)
		{
			string url;
			try
			{
				url = referenceData.Links.Self.Href;
			}
			catch (NullReferenceException)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse(errorRequest, null);
				return errorRequest;
			}

			return GetRexResource<RexReferenceV2>(url, OnResponse);
		}

		/// <summary>
		/// Two requests: the project's root reference link returns reference metadata, whose own
		/// Self link is then fetched for the full reference.
		/// </summary>
		public RexWebRequest GetRootReference(RexProjectMetaDataV2 projectMetaData, RexRequestResult<RexReferenceV2> OnResponse)
		{
			return GetReferenceFromMetaData(projectMetaData.Links.RootRexReference.Href, OnResponse);
		}

		public RexWebRequest GetRootReference(RexProjectV2 project, RexRequestResult<RexReferenceV2> OnResponse)
		{
			return GetReferenceFromMetaData(project.Links.RootRexReference.Href, OnResponse);
		}

		/// <summary>
		/// The nested GetReference reports NotFound itself if the returned metadata has no Self
		/// link.
		/// </summary>
		private RexWebRequest GetReferenceFromMetaData(string urlToMetaData, RexRequestResult<RexReferenceV2> OnResponse)
		{
			return GetRexResource<RexReferenceMetaDataV2>(
				urlToMetaData,
				(request, referenceMetaData) =>
				{
					if (request.ResponseCode != RexApiResponseCode.OK)
					{
						OnResponse(request, null);
					}
					else
					{
						request.AddNestedWebRequest(GetReference(referenceMetaData, OnResponse));
					}
				});
		}

		/// <summary>
		/// Serializes the whole reference as the PUT body and sends it to the reference's own Self
		/// link.
		/// </summary>
		public RexWebRequest PutReferenceFileTransform(RexReferenceV2 referenceData, RexRequestResult<RexReferenceV2> OnResponse)
		{
			// Serialize data for PUT body
			var body = JsonConvert.SerializeObject(referenceData);

			return PutRexResource(referenceData.Links.Self.Href, body, OnResponse);
		}

		#endregion

		#region UserDetails

		public RexWebRequest GetUserDetails(RexRequestResult<RexUserDetailsV2> OnResponse)
		{
			return GetRexResource<RexUserDetailsV2>(RexBaseUrl + RexUserDetailsEndpoint, OnResponse);
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Checks run in order: empty URL gives NotFound, offline is handled next, then the login
		/// check, so cached JSON can be served while logged out; each early exit calls OnResponse
		/// before returning the request.
		/// </summary>
		public RexWebRequest GetRexResource<T>(string url, RexRequestResult<T> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null) where T : class
		{
			if (String.IsNullOrEmpty(url))
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse?.Invoke(errorRequest, null);
				return errorRequest;
			}

			if (ConnectionChecker.CurrentStatus == RexConnectionChecker.Status.Offline)
			{
				// The {?projection} template part is removed so the cache lookup uses the plain
				// resource URL.
				url = url.Replace("{?projection}", String.Empty);
				
				// We are offline, so attempt to get the data from cache
				if (JsonFileCachingEnabled && typeof(T) != typeof(byte[]) && JsonFileCache.IsFileCached(url))
				{
					var response = new RexWebRequest(RexApiResponseCode.OK);
					string jsonData = JsonFileCache.LoadFileText(url);
					var data = JsonConvert.DeserializeObject<T>(jsonData,JsonSettings);
					OnResponse?.Invoke(response, data);
					return response;
				}
				else
				{
					var errorRequest = new RexWebRequest(RexApiResponseCode.NoConnection);
					OnResponse?.Invoke(errorRequest, null);
					return errorRequest;
				}
			}

			if (!IsLoggedIn)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotLoggedIn);
				OnResponse?.Invoke(errorRequest, null);
				return errorRequest;
			}

			var req = new RexRequestParameters<T>()
			{
				Url = url,
				OnResultCallback = OnResponse,
				Timeout = RequestTimeout,
				OnRefreshAuthHeaderCallback = GetAuthHeaderValueBearerToken,
				OnProgressCallback = OnProgress
			};
			// IsJson comes from the built parameters, so the headers can only be added after the
			// object is initialized.
			req.HeaderFields = CreateHeaderFieldsBearerToken(req.IsJson);

			return requestController.HttpGetRequest(req);
		}

		/// <summary>
		/// Rejects, in order, an empty URL with NotFound, an empty body with BadRequest, a
		/// logged-out state with NotLoggedIn and a non-JSON request with BadRequest, before sending
		/// the PUT.
		/// </summary>
		private RexWebRequest PutRexResource<T>(string url, string body, RexRequestResult<T> OnResponse) where T : class
		{
			if (String.IsNullOrEmpty(url))
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotFound);
				OnResponse?.Invoke(errorRequest, null);
				return errorRequest;
			}

			if (body == null || body.Length == 0)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.BadRequest);
				OnResponse?.Invoke(errorRequest, null);
				return errorRequest;
			}

			if (!IsLoggedIn)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.NotLoggedIn);
				OnResponse?.Invoke(errorRequest, null);
				return errorRequest;
			}

			var req = new RexRequestParameters<T>()
			{
				Url = url,
				OnResultCallback = OnResponse,
				Timeout = RequestTimeout,
				DataBodyString = body,
				OnRefreshAuthHeaderCallback = GetAuthHeaderValueBearerToken
			};

			if (!req.IsJson)
			{
				var errorRequest = new RexWebRequest(RexApiResponseCode.BadRequest);
				OnResponse?.Invoke(errorRequest, null);
				return errorRequest;
			}

			// Need to attach json header for J-son data transmission
			req.HeaderFields = CreateHeaderFieldsBearerToken(req.IsJson, true);

			return requestController.HttpPutRequest<T>(req);
		}

		/// <summary>
		/// Always adds the bearer Authorization header; for JSON it adds Content-Type on a PUT and
		/// Accept otherwise, so a JSON GET carries two headers, Authorization and Accept.
		/// </summary>
		private List<KeyValuePair<string, string>> CreateHeaderFieldsBearerToken(bool isJson, bool isPutRequest = false)
		{
			var headerFields = new List<KeyValuePair<string, string>>();

			headerFields.Add(new KeyValuePair<string, string>("Authorization", GetAuthHeaderValueBearerToken()));

			if (isJson)
			{
				// For put requests
				headerFields.Add(isPutRequest
					? new KeyValuePair<string, string>("Content-Type", "application/json")
					: new KeyValuePair<string, string>("Accept", "application/json"));
			}

			return headerFields;
		}

		private string GetAuthHeaderValueBearerToken()
		{
			// Throws NullReferenceException when UserAuthToken is null, which is why callers check
			// IsLoggedIn first.
			return AuthenticationTypeBearer + " " + UserAuthToken.AccessToken;
		}

		/// <summary>
		/// With caching off this is a plain GET; with caching on, a hit is answered synchronously
		/// with OK and skips the connection and login checks, and a miss is fetched and stored
		/// before the caller sees the bytes.
		/// </summary>
		public RexWebRequest DownloadFile(string url, RexRequestResult<byte[]> OnResponse,
			RexWebRequest.OnDownloadProgress OnProgress = null)
		{
			if (!ProjectFileCachingEnabled)
			{
				return GetRexResource(url, OnResponse, OnProgress);
			}

			if (ProjectFileCache.IsFileCached(url))
			{
				var response = new RexWebRequest(RexApiResponseCode.OK);
				OnResponse(response, ProjectFileCache.LoadFileBytes(url));
				return response;
			}

				return GetRexResource<byte[]>(
					url,
					(rexWebRequest, data) =>
					{
						if (rexWebRequest.ResponseCode == RexApiResponseCode.OK)
						{
							// Only OK responses are stored, so failed downloads never end up in
							// the cache.
							ProjectFileCache.StoreFileBytes(url, data);
						}

						OnResponse(rexWebRequest, data);
					},
					OnProgress);

		}

		#endregion
	}
}
