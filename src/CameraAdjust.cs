/*
 * Sets this camera's framing from the screen shape: orthographic cameras get an orthographic size,
 * perspective ones a z position. The adjustment runs once in Awake and again after five
 * end-of-frame waits, so it is applied a second time a few frames after start. An object tagged
 * LevelCamera is marked for destruction in Awake.
 */
using UnityEngine;
using System.Collections;

public class CameraAdjust : MonoBehaviour
{

    private Camera camera;

    private void Awake()
    {
        camera = GetComponent<Camera>();
        // Destroy takes effect at the end of the frame, so the rest of Awake still runs on this
        // object; the coroutine stops once the object is gone.
        if (gameObject.tag == "LevelCamera")
        {
            Destroy(gameObject);
        }

        AdjustCamera();

        StartCoroutine(StartCameraAdjust());
    }

    private IEnumerator StartCameraAdjust()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        AdjustCamera();
    }

    private void AdjustCamera()
    {
        if (Helpers.IsWidescreen())
        {
            if (camera.orthographic)
            {
                camera.orthographicSize = 5;
            }
            else
            {
                Vector3 position = camera.transform.position;
                // Widescreen perspective cameras sit at z = -27, others farther back at -29.
                position.z = -27;
                camera.transform.position = position;
            }
        }
        else
        {
            if (camera.orthographic)
            {
                // Other screens scale the size by the aspect value, e.g. an aspect of 1.2 gives 6.
                camera.orthographicSize = 5 * Helpers.GetScreenAspect();
            }
            else
            {
                Vector3 position = camera.transform.position;
                position.z = -29;
                camera.transform.position = position;
            }
        }
    }
}
