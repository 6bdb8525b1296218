/*
 * Draws a 3D reference grid centred between two objects, with its size scaled to their distance.
 * Refresh rebuilds a 100-unit grid above 100 units apart and a thicker 1000-unit grid above 1000.
 * It runs on enable and whenever the UI camera's field of view changes, and disabling destroys
 * both grids.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;


public class BattleUI_DistanceRuler : MonoBehaviour
{
    public GameObject object1, object2;

    VectorLine gridLines;
    VectorLine largeGridLines;

    public Material smallGridMaterial;

    public Material largeGridMaterial;

    float lastFov = 60;

    /// <summary>
    /// This builds a square grid of discrete segments spanning plus or minus five times distance
    /// around midPoint, 100 units below it. For example, with distance 250 and step 100, -1250 %
    /// 100 is -50, so the bounds snap to -1200 and 1200. That gives 25 lines in each direction.
    /// </summary>
    VectorLine Step(int step, int distance, Vector3 midPoint, int width, Material mat)
    {
        if (distance < step) return null;

        int xMin = (int)(-distance * 5f);
        int zMin = (int)(-distance * 5f);
        xMin -= xMin % step;
        zMin -= zMin % step;

        int xMax = (int)(distance * 5f);
        int zMax = (int)(distance * 5f);
        xMax -= xMax % step;
        zMax -= zMax % step;

        var list = new List<Vector3>();
        for (int i = xMin; i <= xMax; i += step)
        {
            list.Add(new Vector3(i, -100, zMin) + midPoint);
            list.Add(new Vector3(i, -100, zMax) + midPoint);
        }
        for (int i = zMin; i <= zMax; i += step)
        {
            list.Add(new Vector3(xMin, -100, i) + midPoint);
            list.Add(new Vector3(xMax, -100, i) + midPoint);
        }

        // With LineType.Discrete, each consecutive pair of points becomes one separate segment.
        var line = new VectorLine("Grid Small Steps", list.ToArray(), mat, width, LineType.Discrete);
        line.Draw3D();
        return line;
    }

    void OnEnable()
    {
        Refresh();
    }
    void Update()
    {
        var uiCam = NGUITools.FindCameraForLayer(this.gameObject.layer);
        // Refresh runs only when the field of view differs from the last value seen, which starts
        // at 60.
        if (uiCam != null)
        if (uiCam.fieldOfView != lastFov)
        {
            Refresh();
            lastFov = uiCam.fieldOfView;
        }
    }
    public void Refresh()
    {
        var p1 = object1.transform.position;
        var p2 = object2.transform.position;

        var mid = (p1 + p2) * .5f;

        var distance = (p2 - p1).magnitude;

        if (distance > 100)
        {
            // The old grid is destroyed before rebuilding, so only one set of lines exists at a
            // time.
            VectorLine.Destroy(ref gridLines);
            gridLines = Step(100, (int)distance, mid, 1, smallGridMaterial);
        }
        else
            VectorLine.Destroy(ref gridLines);

        if (distance > 1000)
        {
            VectorLine.Destroy(ref largeGridLines);
            largeGridLines = Step(1000, (int)distance, mid, 3, largeGridMaterial);
        }
        else
            VectorLine.Destroy(ref largeGridLines);

        if (gridLines != null) gridLines.Draw3D();
        if (largeGridLines != null) largeGridLines.Draw3D();

    }

    void OnDisable()
    {
        VectorLine.Destroy(ref gridLines);
        VectorLine.Destroy(ref largeGridLines);
    }
}
