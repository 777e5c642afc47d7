/*
 * Static helpers that rotate a vector through an angle in radians, either about an arbitrary axis
 * through the origin or about one coordinate axis. In each result, components smaller than 1e-10
 * in magnitude are snapped to exactly zero.
 */
using UnityEngine;

public class ToolHelper 
{
    public static Vector3 RotateVector3(Vector3 vector, Vector3 axis, float angle)
    {
        float vX = vector.x, vY = vector.y, vZ = vector.z;
        float axisX = axis.x, axisY = axis.y, axisZ = axis.z;

        float lenA = vX * vX + vY * vY + vZ * vZ;//旋转点
        float lenB = axisX * axisX + axisY * axisY + axisZ * axisZ;
        float dot = (vX * axisX + vY * axisY + vZ * axisZ);
        // cos is the squared cosine of the angle between vector and axis, so it is 1 for a
        // parallel vector pointing either way. That case and zero lengths log a warning and return
        // Vector3.zero.
        float cos = dot * dot / (lenA * lenB);

        if (lenA == 0 || lenB == 0 || cos == 1)
        {
            Debug.LogWarning("旋转点/轴点在坐标原点上，或者旋转点在旋转轴上");
            return Vector3.zero;
        }

        // k × axis is the part of the vector along the axis, which stays fixed, and (x0, y0, z0)
        // is the perpendicular part that gets rotated.
        float k = dot / lenB;
        float kAxisX = k * axisX;
        float kAxisY = k * axisY;
        float kAxisZ = k * axisZ;

        float c = Mathf.Cos(angle);
        float s = Mathf.Sin(angle);
        float x0 = vX - kAxisX;
        float y0 = vY - kAxisY;
        float z0 = vZ - kAxisZ;

        float resultX = 0.0f, resultY = 0.0f, resultZ = 0.0f;

        // The sine term uses the perpendicular part crossed with the axis, divided by the axis
        // length. For example, (1,0,0) turned by π/2 about (0,0,1) becomes (0,-1,0).
        resultX = x0 * c + (y0 * axisZ - z0 * axisY) / Mathf.Sqrt(lenB) * s + kAxisX;
        resultY = y0 * c + (z0 * axisX - x0 * axisZ) / Mathf.Sqrt(lenB) * s + kAxisY;
        resultZ = z0 * c + (x0 * axisY - y0 * axisX) / Mathf.Sqrt(lenB) * s + kAxisZ;

        resultX = Mathf.Abs(resultX) < 1e-10 ? 0 : resultX;
        resultY = Mathf.Abs(resultY) < 1e-10 ? 0 : resultY;
        resultZ = Mathf.Abs(resultZ) < 1e-10 ? 0 : resultZ;
        return new Vector3(resultX, resultY, resultZ);
    }

    public static Vector3 RotateX(Vector3 vector, float angleX)
    {
        float y = vector.y, z = vector.z;
        float yy = y * Mathf.Cos(angleX) - z * Mathf.Sin(angleX);
        float zz = z * Mathf.Cos(angleX) + y * Mathf.Sin(angleX);
        y = Mathf.Abs(yy) < 1e-10 ? 0 : yy;
        z = Mathf.Abs(zz) < 1e-10 ? 0 : zz;
        return new Vector3(vector.x, y, z);
    }

    public static Vector3 RotateY(Vector3 vector, float angleY)
    {
        float x = vector.x, z = vector.z;
        // Example: (1,0,0) turned by π/2 becomes (0,0,1).
        float xx = x * Mathf.Cos(angleY) - z * Mathf.Sin(angleY);
        float zz = z * Mathf.Cos(angleY) + x * Mathf.Sin(angleY);
        x = Mathf.Abs(xx) < 1e-10 ? 0 : xx;
        z = Mathf.Abs(zz) < 1e-10 ? 0 : zz;
        return new Vector3(x, vector.y, z);
    }

    public static Vector3 RotateZ(Vector3 vector, float angleZ)
    {
        float x = vector.x, y = vector.y;
        // Example: (1,0,0) turned by π/2 becomes (0,1,0), and RotateX turns (0,1,0) into (0,0,1).
        float xx = x * Mathf.Cos(angleZ) - y * Mathf.Sin(angleZ);
        float yy = y * Mathf.Cos(angleZ) + x * Mathf.Sin(angleZ);
        x = Mathf.Abs(xx) < 1e-10 ? 0 : xx;
        y = Mathf.Abs(yy) < 1e-10 ? 0 : yy;
        return new Vector3(x, y, vector.z);
    }
}
