/*
 * Rotates this object every frame to match only the model camera's yaw, keeping it upright.
 */
using UnityEngine;

public class GameObjectBillboard : MonoBehaviour
{
    private ModelCamera modelCamera;

    private void Awake()
    {
        modelCamera = ModelCamera.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        transform.rotation = Quaternion.Euler(0.0f, modelCamera.transform.rotation.eulerAngles.y, 0.0f);
    }
}
