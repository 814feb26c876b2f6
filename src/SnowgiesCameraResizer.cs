/*
 * Moves a camera in height and depth to suit the screen aspect ratio. It interpolates linearly
 * between positions tuned for 4:3 and 16:9.
 */
using UnityEngine;

public class SnowgiesCameraResizer : MonoBehaviour {
    public Camera snowgiesCamera;
    float maxAspect = 16.0f / 9.0f, minAspect = 4.0f / 3.0f;

    public float maxAspectPosition = 9.98f;
    public float maxAspectDepth = -21.08f;
    public float minAspectPosition = 9.43f;
    public float minAspectDepth = -22.71f;


    public void ChangeSnowgiesCamera(float aspect) {
        if(snowgiesCamera != null) {
            // x is kept; only y and z follow the aspect.
            snowgiesCamera.transform.position = new Vector3(
                                                    snowgiesCamera.transform.position.x,
                                                    GetParamValue(aspect, maxAspectPosition, minAspectPosition),
                                                    GetParamValue(aspect, maxAspectDepth, minAspectDepth)
                                                );
        }
    }

    /// <summary>
    /// Fits a line through (4/3, minAspectParam) and (16/9, maxAspectParam) and evaluates it at the
    /// actual aspect, extrapolating outside that range; with the defaults, 16/9 gives height 9.98
    /// and depth -21.08.
    /// </summary>
    float GetParamValue(float actualAspectRatio, float maxAspectParam, float minAspectParam) {
        float mXMxLine = (maxAspectParam - minAspectParam) / (maxAspect - minAspect);
        float yAxisCross = maxAspectParam - mXMxLine * maxAspect;

        return actualAspectRatio * mXMxLine + yAxisCross;
    }
}
