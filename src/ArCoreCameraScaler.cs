using System;
using UnityEngine;

/// <summary>
/// Maps points between AR space (the arena placed on a table, turned by GameController.arTwistAngle)
/// and game space: one AR unit spans ArWorldScale game units. Outside AR mode both maps are the
/// identity. InverseTransformPoint undoes TransformPoint.
/// </summary>
public static class ArCoreCameraScaler
{
    private const float ArWorldScale = 10f;

    public static Vector3 TransformPoint(Vector3 p)
    {
        if (!GameController.arMode)
        {
            return p;
        }
        Vector3 r = RotateY(p, -GameController.arTwistAngle);
        return new Vector3(r.x * ArWorldScale, r.y * ArWorldScale, r.z * ArWorldScale);
    }

    public static Vector3 InverseTransformPoint(Vector3 p)
    {
        if (!GameController.arMode)
        {
            return p;
        }
        return RotateY(new Vector3(p.x / ArWorldScale, p.y / ArWorldScale, p.z / ArWorldScale), GameController.arTwistAngle);
    }

    /// <summary>
    /// Turns p about the y axis by degrees, clockwise seen from above as Unity turns a transform.
    /// </summary>
    private static Vector3 RotateY(Vector3 p, float degrees)
    {
        double rad = degrees * Math.PI / 180.0;
        float cos = (float)Math.Cos(rad);
        float sin = (float)Math.Sin(rad);
        return new Vector3(p.x * cos + p.z * sin, p.y, p.z * cos - p.x * sin);
    }
}
