using BansheeGz.BGSpline.Curve;
using UnityEngine;

namespace Assets.Scripts.Algorithm
{
    public class JEFunnelCalculator
    {
        /// <summary>
        /// Twice the signed area of abc in the XZ plane, with y ignored. The sign tells which side
        /// of ab point c lies on.
        /// </summary>
        public static float TriArea2(Vector3 a, Vector3 b, Vector3 c)
        {
            float num = b.x - a.x;
            float num2 = b.z - a.z;
            float num3 = c.x - a.x;
            float num4 = c.z - a.z;
            float num5 = num3 * num2 - num * num4;
            return num5;
        }

        public static bool vEqual(Vector3 a, Vector3 b)
        {
            return Vector3.SqrMagnitude(a - b) < eq;
        }

        /// <summary>
        /// Points closer than 0.001 units count as equal, since squared 0.001 is 1e-6.
        /// </summary>
        private static float eq = 1.0000001E-06f;

        /// <summary>
        /// allVerts holds portals as pairs at even and odd indices. Start and end are padded in as
        /// zero-width portals so the funnel opens at start and closes at end. The padding is
        /// removed afterwards, so allVerts is left as passed in.
        /// </summary>
        public static void Funnel(BetterList<Vector3> allVerts, Vector3 start, Vector3 end, BetterList<Vector3> path)
        {
            path.Clear();
            allVerts.Insert(0, start);
            allVerts.Insert(0, start);
            allVerts.Add(end);
            allVerts.Add(end);
            int num = (int)((float)allVerts.size * 0.5f);
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;
            Vector3 vector = allVerts[0];
            Vector3 vector2 = allVerts[0];
            Vector3 vector3 = allVerts[1];
            for (int i = 0; i < num; i++)
            {
                Vector3 a = allVerts[i * 2];
                Vector3 vector4 = allVerts[i * 2 + 1];
                // The odd-index side narrows the funnel. If it would cross the other side, the
                // other side's point becomes a corner and the scan resumes after that portal.
                if (JEFunnelCalculator.TriArea2(vector, vector3, vector4) <= 0f)
                {
                    if (JEFunnelCalculator.vEqual(vector, vector3) || JEFunnelCalculator.TriArea2(vector, vector2, vector4) > 0f)
                    {
                        vector3 = vector4;
                        num4 = i;
                    }
                    else
                    {
                        path.Add(vector2);
                        vector3 = (vector2 = (vector = vector2));
                        i = (num3 = (num2 = num3));
                        num4 = num3;
                        continue;
                    }
                }
                // The same rule applies to the even-index side, with the signs mirrored.
                if (JEFunnelCalculator.TriArea2(vector, vector2, a) >= 0f)
                {
                    if (JEFunnelCalculator.vEqual(vector, vector2) || JEFunnelCalculator.TriArea2(vector, vector3, a) < 0f)
                    {
                        vector2 = a;
                        num3 = i;
                    }
                    else
                    {
                        path.Add(vector3);
                        vector3 = (vector2 = (vector = vector3));
                        i = (num3 = (num2 = num4));
                        num4 = num2;
                    }
                }
            }
            // end is always the last corner. start itself is never added to path.
            path.Add(allVerts[allVerts.size - 1]);
            allVerts.RemoveAt(0);
            allVerts.RemoveAt(0);
            allVerts.RemoveAt(allVerts.size - 1);
            allVerts.RemoveAt(allVerts.size - 1);
        }
    }
}
