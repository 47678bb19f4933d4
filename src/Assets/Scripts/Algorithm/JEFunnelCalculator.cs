/*
 * Path smoothing by string pulling through a corridor of portals. allVerts holds each portal as a
 * left vertex followed by a right vertex. Funnel walks the portals keeping an apex and left and
 * right edges, and emits a corner whenever one edge would cross the other. All side tests use
 * TriArea2 on the XZ plane, so heights are ignored.
 */
using BansheeGz.BGSpline.Curve;
using UnityEngine;

namespace Assets.Scripts.Algorithm
{
    public class JEFunnelCalculator
    {
        /// <summary>
        /// Twice the signed XZ area: with a=(0,0,0), b=(1,0,0), c=(0,0,1) it gives 0*0 - 1*1 = -1,
        /// swapping b and c gives +1, and y never counts.
        /// </summary>
        public static float TriArea2(Vector3 a, Vector3 b, Vector3 c)
        {
            float abx = b.x - a.x;
            float abz = b.z - a.z;
            float acx = c.x - a.x;
            float acz = c.z - a.z;
            return acx * abz - abx * acz;
        }

        public static bool vEqual(Vector3 a, Vector3 b)
        {
            return Vector3.SqrMagnitude(a - b) < eq;
        }

        /// <summary>
        /// Squared-distance threshold, so vEqual treats points less than about 0.001 apart as the
        /// same point.
        /// </summary>
        private static float eq = 1.0000001E-06f;

        public static void Funnel(BetterList<Vector3> allVerts, Vector3 start, Vector3 end, BetterList<Vector3> path)
        {
            path.Clear();
            // Start and end are each added twice so they form zero-width first and last portals.
            // The four extra entries are removed at the end, leaving the caller's list as it was.
            allVerts.Insert(0, start);
            allVerts.Insert(0, start);
            allVerts.Add(end);
            allVerts.Add(end);
            // The truncating cast drops an odd trailing vertex.
            int portalCount = (int)(allVerts.size * 0.5f);
            int apexIndex = 0;
            int leftIndex = 0;
            int rightIndex = 0;
            Vector3 portalApex = allVerts[0];
            Vector3 portalLeft = allVerts[0];
            Vector3 portalRight = allVerts[1];
            for (int i = 0; i < portalCount; i++)
            {
                Vector3 left = allVerts[i * 2];
                Vector3 right = allVerts[i * 2 + 1];
                if (JEFunnelCalculator.TriArea2(portalApex, portalRight, right) <= 0f)
                {
                    // The right edge tightens unless it would cross the left edge. In that case
                    // the left point becomes a corner and the new apex, and continue plus i++
                    // restarts the scan at the portal after it.
                    if (JEFunnelCalculator.vEqual(portalApex, portalRight) || JEFunnelCalculator.TriArea2(portalApex, portalLeft, right) > 0f)
                    {
                        portalRight = right;
                        rightIndex = i;
                    }
                    else
                    {
                        path.Add(portalLeft);
                        portalRight = (portalLeft = (portalApex = portalLeft));
                        i = (leftIndex = (apexIndex = leftIndex));
                        rightIndex = leftIndex;
                        continue;
                    }
                }
                if (JEFunnelCalculator.TriArea2(portalApex, portalLeft, left) >= 0f)
                {
                    if (JEFunnelCalculator.vEqual(portalApex, portalLeft) || JEFunnelCalculator.TriArea2(portalApex, portalRight, left) < 0f)
                    {
                        portalLeft = left;
                        leftIndex = i;
                    }
                    else
                    {
                        path.Add(portalRight);
                        portalRight = (portalLeft = (portalApex = portalRight));
                        i = (leftIndex = (apexIndex = rightIndex));
                        rightIndex = apexIndex;
                    }
                }
            }
            // path receives the corners and the end point, never the start point.
            path.Add(allVerts[allVerts.size - 1]);
            allVerts.RemoveAt(0);
            allVerts.RemoveAt(0);
            allVerts.RemoveAt(allVerts.size - 1);
            allVerts.RemoveAt(allVerts.size - 1);
        }
    }
}
