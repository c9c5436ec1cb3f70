using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace PelteRel.Rex.Web
{
	/// <summary>
	/// Probes the API address every few seconds. Any HTTP answer counts as online, a request that
	/// got no answer (response code 0) as offline. The status is NotInitialized until the first
	/// probe ends, and every change raises OnConnectionStatusChanged.
	/// </summary>
	public class RexConnectionChecker : MonoBehaviour
	{
		public enum Status { NotInitialized, Online, Offline }

		public delegate void ConnectionStatusChanged(bool isConnected);

		private const float firstCheckDelaySeconds = 1f;
		private const float checkIntervalSeconds = 3f;
		private const int probeTimeoutSeconds = 5;

		/// <summary>
		/// The address probed; nothing is probed while it is empty.
		/// </summary>
		public string Url { get; set; }

		public Status CurrentStatus { get; private set; } = Status.NotInitialized;

		public bool IsConnected => CurrentStatus == Status.Online;

		public event ConnectionStatusChanged OnConnectionStatusChanged;

		private IEnumerator Start()
		{
			// The first probe waits a moment, so that the scenes loaded at start are listening.
			yield return new WaitForSeconds(firstCheckDelaySeconds);
			while (true)
			{
				if (!string.IsNullOrEmpty(Url))
				{
					using (var request = UnityWebRequest.Get(Url))
					{
						request.timeout = probeTimeoutSeconds;
						yield return request.SendWebRequest();
						SetStatus(request.responseCode != 0 ? Status.Online : Status.Offline);
					}
				}

				yield return new WaitForSeconds(checkIntervalSeconds);
			}
		}

		private void SetStatus(Status status)
		{
			if (status == CurrentStatus)
				return;

			CurrentStatus = status;
			OnConnectionStatusChanged?.Invoke(IsConnected);
		}
	}
}
