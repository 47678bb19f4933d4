/*
 * Tests whether point p lies strictly inside triangle abc by solving for barycentric coordinates
 * measured from corner c.
 */
using UnityEngine;

namespace Assets.Scripts
{
	public static class JEMathHelper
	{
		public static bool PointInTri(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
		{
			Vector2 v0 = b - c;
			Vector2 v1 = a - c;
			Vector2 v2 = p - c;

			// Compute dot products
			float dot00 = Vector2.Dot(v0, v0);
			float dot01 = Vector2.Dot(v0, v1);
			float dot02 = Vector2.Dot(v0, v2);
			float dot11 = Vector2.Dot(v1, v1);
			float dot12 = Vector2.Dot(v1, v2);

			// Compute barycentric coordinates
			float invDenom = 1 / (dot00 * dot11 - dot01 * dot01);
			float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
			float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

			// Check if point is in triangle
			return (u > 0) && (v > 0) && (u + v < 1);
		}
	}
}
