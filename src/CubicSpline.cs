/*
 * Builds a spline through a list of knots. Calculate solves for a first derivative at each knot
 * and turns each pair of neighbouring knots into a Cubic in s from 0 to 1. Spline wraps this with
 * per-segment chord lengths, which PointOnSpline uses up to move a point along the current
 * segment.
 */
using UnityEngine;

public class CubicSpline
{
	public class Cubic
	{
		private Vector3 a;

		private Vector3 b;

		private Vector3 c;

		private Vector3 d;

		public Cubic(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		public Vector3 GetPointOnSpline(float s)
		{
			// Horner form of a + b s + c s^2 + d s^3, so s=0 gives a.
			return ((this.d * s + this.c) * s + this.b) * s + this.a;
		}
	}

	public class Spline
	{
		public CubicSpline.Cubic[] Points;

		public float[] distances;

		/// <summary>
		/// Nothing here advances it, so the caller moves it to the next segment.
		/// </summary>
		public int CurrentStep;

		public bool Valid;

		public bool[] recalculated;

		private int _n;

		private Vector3[] _v;

		/// <summary>
		/// n is the segment count and v holds the knots, with at least n+1 entries needed. v is
		/// kept by reference, so later knot edits change the caller's array.
		/// </summary>
		public Spline(int n, Vector3[] v)
		{
			this._n = n;
			this._v = v;
			this.recalculated = new bool[v.Length];
			for (int i = 0; i < this.recalculated.Length; i++)
			{
				this.recalculated[i] = false;
			}
			if (this._v.Length > 1)
			{
				this.distances = new float[this._v.Length - 1];
			}
			this.Valid = true;
			this.ReCalculatePath(1);
			this.CurrentStep = 0;
		}

		public void ReCalculatePartOfPath(int pos)
		{
			if (this.recalculated[pos])
			{
				return;
			}
			if (this._v.Length <= pos + 1)
			{
				return;
			}
			// Collapses knot pos onto the next one. Each index can do this once, and the last
			// index is ignored.
			this._v[pos] = this._v[pos + 1];
			this.recalculated[pos] = true;
			this.ReCalculatePath(1);
		}

		private void ReCalculatePath(int fromPos)
		{
			// An n of 1 or less marks the spline invalid and leaves Points unset.
			if (this._n <= 1)
			{
				this.Valid = false;
				return;
			}
			for (int i = fromPos; i < this._v.Length; i++)
			{
				this.distances[i - 1] = (this._v[i] - this._v[i - 1]).magnitude;
			}
			this.Points = CubicSpline.Calculate(this._n, this._v);
		}

		public Vector3 PointOnSpline(float distance)
		{
			// Takes distance off the segment's remaining length and sets s = clamp(1 - remaining,
			// 0, 1). For example, remaining 4.5 gives s 0 and remaining 0.25 gives 0.75, so s
			// moves only over the last unit.
			this.distances[this.CurrentStep] -= distance;
			float s = this.distances[this.CurrentStep];
			s = Mathf.Max(Mathf.Min(1f, 1f - s), 0f);
			return this.Points[this.CurrentStep].GetPointOnSpline(s);
		}
	}

	/// <summary>
	/// Natural cubic spline solved per axis as a tridiagonal system. gamma holds the reduced
	/// diagonal factors, delta the forward-swept right side, and derivatives the first derivative at
	/// each knot.
	/// </summary>
	public static CubicSpline.Cubic[] Calculate(int n, Vector3[] v)
	{
		// Example with n=1, x only, v0=0, v1=3: gamma is 0.5 then 2/3, delta is 4.5 then 3, the
		// derivatives are 3 and 3, and the cubic is 3s, a straight line.
		Vector3[] gamma = new Vector3[n + 1];
		Vector3[] delta = new Vector3[n + 1];
		Vector3[] derivatives = new Vector3[n + 1];
		// The rows are 2,1 at the first end, 1,4,1 inside and 1,2 at the last end, with right
		// sides 3(v1-v0), 3(v[i+1]-v[i-1]) and 3(v[n]-v[n-1]); gamma[0] = 1/2 comes from the first
		// row's 2.
		gamma[0] = Vector3.zero;
		gamma[0].x = 0.5f;
		gamma[0].y = 0.5f;
		gamma[0].z = 0.5f;
		for (int i = 1; i < n; i++)
		{
			gamma[i].x = 1f / (4f - gamma[i - 1].x);
			gamma[i].y = 1f / (4f - gamma[i - 1].y);
			gamma[i].z = 1f / (4f - gamma[i - 1].z);
		}
		gamma[n].x = 1f / (2f - gamma[n - 1].x);
		gamma[n].y = 1f / (2f - gamma[n - 1].y);
		gamma[n].z = 1f / (2f - gamma[n - 1].z);
		delta[0].x = 3f * (v[1] - v[0]).x * gamma[0].x;
		delta[0].y = 3f * (v[1] - v[0]).y * gamma[0].y;
		delta[0].z = 3f * (v[1] - v[0]).z * gamma[0].z;
		for (int j = 1; j < n; j++)
		{
			delta[j].x = (3f * (v[j + 1] - v[j - 1]) - delta[j - 1]).x * gamma[j].x;
			delta[j].y = (3f * (v[j + 1] - v[j - 1]) - delta[j - 1]).y * gamma[j].y;
			delta[j].z = (3f * (v[j + 1] - v[j - 1]) - delta[j - 1]).z * gamma[j].z;
		}
		delta[n].x = (3f * (v[n] - v[n - 1]) - delta[n - 1]).x * gamma[n].x;
		delta[n].y = (3f * (v[n] - v[n - 1]) - delta[n - 1]).y * gamma[n].y;
		delta[n].z = (3f * (v[n] - v[n - 1]) - delta[n - 1]).z * gamma[n].z;
		derivatives[n] = delta[n];
		for (int k = n - 1; k >= 0; k--)
		{
			derivatives[k].x = delta[k].x - gamma[k].x * derivatives[k + 1].x;
			derivatives[k].y = delta[k].y - gamma[k].y * derivatives[k + 1].y;
			derivatives[k].z = delta[k].z - gamma[k].z * derivatives[k + 1].z;
		}
		CubicSpline.Cubic[] cubics = new CubicSpline.Cubic[n];
		for (int l = 0; l < n; l++)
		{
			// With a = v[l], b = D[l] and c, d as given, s=1 yields v[l+1] with slope D[l+1], so
			// neighbouring segments meet with equal tangents.
			cubics[l] = new CubicSpline.Cubic(v[l], derivatives[l], 3f * (v[l + 1] - v[l]) - 2f * derivatives[l] - derivatives[l + 1], 2f * (v[l] - v[l + 1]) + derivatives[l] + derivatives[l + 1]);
		}
		return cubics;
	}
}
