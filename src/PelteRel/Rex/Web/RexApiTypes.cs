namespace PelteRel.Rex.Web
{
	/// <summary>
	/// HTTP answers keep their status number, so a status casts straight to this type. The values
	/// below 100 are the client's own outcomes; NoConnection is 0, the status of a request that got
	/// no answer.
	/// </summary>
	public enum RexApiResponseCode
	{
		NoConnection = 0,
		NotFinishedYet = 1,
		UserCancelled = 2,
		RequestTimedOut = 3,
		NotLoggedIn = 4,
		GenericError = 5,
		OK = 200,
		BadRequest = 400,
		Unauthorized = 401,
		Forbidden = 403,
		NotFound = 404
	}

	/// <summary>
	/// The result is null unless the request's code is OK.
	/// </summary>
	public delegate void RexRequestResult<T>(RexWebRequest request, T result);

	public enum RexSocialLoginProvider { Facebook }

	// The parts of the Rex API that RexWebApiV2 serves; nothing calls through them.
	public interface IRexRestEndpointAuthentication { }
	public interface IRexRestEndpointCampaign { }
	public interface IRexRestEndpointModel { }
	public interface IRexRestEndpointProject { }
	public interface IRexRestEndpointReference { }
	public interface IRexRestEnpointUser { }
}
