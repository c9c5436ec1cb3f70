/*
 * Drives the alpha of the attached RawImage from the slider-transparency event, starting at 0.95
 * and listening for changes until the object is destroyed.
 */
using UnityEngine;
using PelteRel.Rex.EventMessaging;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class ModelRenderingTransparencyChanged : MonoBehaviour
{
    private static readonly string transparencyChangedEventID = EventDefinitions.ARScreenEvents.SliderTransparencyChanged.GetEventID();
    
    private RawImage image;

   void Awake()
   {
        image = GetComponent<RawImage>();
        OnTransparencyChanged(0.95f);
        EventManager.StartListening(transparencyChangedEventID, OnTransparencyChanged);
   }

   void OnDestroy()
   {
        EventManager.StopListening(transparencyChangedEventID, OnTransparencyChanged);
   }

    void OnTransparencyChanged(float value)
    {
        // Color is a struct, so it is copied, edited and assigned back, because assigning
        // image.color.a directly would not compile.
        Color c = image.color;
        c.a = value;
        image.color = c;
    }
}
