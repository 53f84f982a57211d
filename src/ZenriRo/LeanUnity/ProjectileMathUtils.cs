using UnityEngine;

namespace ZenriRo.LeanUnity
{
	public static class ProjectileMathUtils
	{
		/// <summary>
		/// Where a shot fired now at projectileSpeed meets a target moving at constant velocity:
		/// the first t >= 0 with |targetPos + targetVelocity * t - shooterPos| = projectileSpeed * t.
		/// Without a speed or a meeting, the target's position.
		/// </summary>
		public static Vector3 CalcInterceptPosition(Vector3 targetPos, Vector3 targetVelocity, Vector3 shooterPos, float projectileSpeed)
		{
			if (projectileSpeed <= 0f)
				return targetPos;

			Vector3 d = targetPos - shooterPos;
			float a = Vector3.Dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
			float b = 2f * Vector3.Dot(d, targetVelocity);
			float c = Vector3.Dot(d, d);
			float t = -1f;

			if (Mathf.Abs(a) < 1e-6f)
			{
				// The target is as fast as the shot: the equation is linear.
				if (b < 0f)
					t = -c / b;
			}
			else
			{
				float disc = b * b - 4f * a * c;
				if (disc >= 0f)
				{
					float sq = Mathf.Sqrt(disc);
					float t1 = (-b - sq) / (2f * a);
					float t2 = (-b + sq) / (2f * a);
					t = Mathf.Min(t1, t2);
					if (t < 0f)
						t = Mathf.Max(t1, t2);
				}
			}

			return t >= 0f ? targetPos + targetVelocity * t : targetPos;
		}
	}
}
