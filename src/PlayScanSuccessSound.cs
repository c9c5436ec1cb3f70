/*
 * Plays the attached audio clip and triggers a short device vibration each time a QR scan success
 * event is raised; the listener added in Awake is removed in OnDestroy with the same method.
 */
using System.Collections;
using UnityEngine;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;

[RequireComponent(typeof(AudioSource))]
public class PlayScanSuccessSound : MonoBehaviour
{
    private AudioSource audio;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
        EventManager.StartListening(
            QRScanningEvents.QRScanSuccess.GetEventID(),
            OnScanSuccess
        );
    }

    private void OnDestroy()
    {
        EventManager.StopListening(
            QRScanningEvents.QRScanSuccess.GetEventID(),
            OnScanSuccess
        );
    }

    private void OnScanSuccess()
    {
        audio.Play();
        StartCoroutine(Vibrate());
    }

    private IEnumerator Vibrate()
    {
        Handheld.Vibrate();
        yield return new WaitForSeconds(0.25f);
    }
}
