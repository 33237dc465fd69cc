// Stand-in for the Unity engine: Plane and GeometryUtility (frustum planes and box tests); the Assertions and SocialPlatforms namespaces the files name.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Cross(b - a, c - a).normalized; m_Distance = -Vector3.Dot(m_Normal, a); }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }
    }

    public static class GeometryUtility
    {
        // The six planes (left, right, bottom, top, near, far) of a world-to-projection matrix, facing inward.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
        {
            Plane[] p = new Plane[6];
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            p[0] = Make(r3 + r0); p[1] = Make(r3 - r0); p[2] = Make(r3 + r1); p[3] = Make(r3 - r1); p[4] = Make(r3 + r2); p[5] = Make(r3 - r2);
            return p;
        }
        public static Plane[] CalculateFrustumPlanes(Camera camera) { return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix); }
        static Plane Make(Vector4 v)
        {
            Vector3 n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            return len == 0f ? new Plane(Vector3.up, 0f) : new Plane(n / len, v.w / len);
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane pl in planes)
            {
                Vector3 n = pl.normal, c = bounds.center, e = bounds.extents;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (pl.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile { }
}
