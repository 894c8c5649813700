/*
 * Fixed-point collision helpers for spheres against spheres, and for spheres against yaw-rotated
 * boxes tested in the XZ plane. Sphere tests turn a moving sphere into a ray cast against a sphere
 * grown by both radii. They report a contact position and a normal that points away from the
 * obstacle. Box tests first run a coarse sphere test that uses the box's largest extent. That
 * adjusted position then goes into a 2D rectangle test in the box's unrotated frame, and the
 * resulting point and normal are rotated back. The private helpers report which rectangle edge was
 * hit through the AABBSide enum.
 */
using JaldaFen;
using UnityEngine;

public class FixedPhysics {
	/// <summary>
	/// The comparison is strict, so touching spheres do not count: radii 1 and 2 with centers 3
	/// apart give false.
	/// </summary>
	public static bool StaticSphereIntersectsStaticSphere(Fixed3 staticSpherePosA, Fixed staticSphereRadiusA,
		Fixed3 staticSpherePosB, Fixed staticSphereRadiusB) {

		return Fixed3.Distance(staticSpherePosA, staticSpherePosB) < staticSphereRadiusA + staticSphereRadiusB;
	}

	/// <summary>
	/// A moving sphere stops where it first touches the static one along its velocity; a sphere at
	/// rest is pushed straight out. In both cases the normal points from the static center to the
	/// new position. An overlap that already exists while moving still reports a hit with time zero
	/// through the ray test.
	/// </summary>
	public static bool SphereIntersectsStaticSphere(Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity,
		Fixed3 staticSpherePos, Fixed staticSphereRadius,
		out Fixed3 adjustedSpherePos, out Fixed3 reflectionNormal) {

		if (Fixed.Zero < sphereVelocity.sqrMagnitude) {
			Fixed time = Fixed.Zero;
			if (MovingSphereIntersectsStaticSphere(spherePos, sphereRadius, sphereVelocity, staticSpherePos, staticSphereRadius, out time)) {
				// time is a distance along the unit direction, so the sphere advances that far,
				// not time multiplied by the velocity.
				adjustedSpherePos = spherePos + (sphereVelocity.normalized * time);
				reflectionNormal = (adjustedSpherePos - staticSpherePos).normalized;
				return true;
			}
		}
		else if (StaticSphereIntersectsStaticSphere(spherePos, sphereRadius, staticSpherePos, staticSphereRadius)) {
			// Places the sphere so the centers are exactly the sum of the radii apart along their
			// current line. For example, a static sphere at the origin with radius 2 and a sphere
			// at (1,0,0) with radius 1 give (3,0,0) with normal (1,0,0).
			adjustedSpherePos = staticSpherePos +
				((spherePos - staticSpherePos).normalized * (sphereRadius + staticSphereRadius));
			reflectionNormal = (adjustedSpherePos - staticSpherePos).normalized;
			return true;
		}

		// On a miss the position is unchanged and the normal is zero.
		adjustedSpherePos = spherePos;
		reflectionNormal = Fixed3.zero;
		return false;
	}

	public static bool MovingSphereIntersectsStaticSphere(Fixed3 movingSpherePos, Fixed movingSphereRadius,
		Fixed3 movingSphereVelocity, Fixed3 staticSpherePos, Fixed staticSphereRadius, out Fixed time) {

		// Growing the static sphere by the moving radius turns the sphere-sphere test into a ray
		// cast from the moving center. The hit counts only if its distance is less than this
		// step's travel: velocity (0,0,5) accepts a hit at 3 but not one at 6.
		if (RayIntersectsStaticSphere(movingSpherePos, movingSphereVelocity.normalized,
				staticSpherePos, movingSphereRadius + staticSphereRadius, out time)) {
			if (time < movingSphereVelocity.magnitude) {
				return true;
			}
		}

		return false;
	}

	// This is loosely based on http://www.scratchapixel.com/lessons/3d-basic-lessons/lesson-7-intersecting-simple-shapes/ray-sphere-intersection/
	public static bool RayIntersectsStaticSphere(Fixed3 rayPos, Fixed3 rayDir,
		Fixed3 staticSpherePos, Fixed staticSphereRadius, out Fixed time) {

		// rayDir must be unit length (callers normalize it), so time is a distance. L points from
		// the center to the ray origin, so tca > 0 means the ray heads away from the center and d2
		// > 0 means the origin is outside.
		Fixed3 L = rayPos - staticSpherePos;
		Fixed tca = Fixed3.Dot(L, rayDir);
		Fixed d2 = Fixed3.Dot(L, L) - staticSphereRadius * staticSphereRadius;
		// An origin that is outside and heading away can never hit.
		if (d2 > Fixed.Zero && tca > Fixed.Zero) {
			time = Fixed.Zero;
			return false;
		}

		// thc2 is the discriminant; a negative value means the ray's line misses the sphere.
		Fixed thc2 = tca * tca - d2;
		if (thc2 < Fixed.Zero) {
			time = Fixed.Zero;
			return false;
		}

		// This is the nearer root. With origin (0,0,-5), direction (0,0,1) and a unit sphere at
		// the origin: tca is -5, d2 is 24, thc2 is 1, so time is 4. From inside the sphere this
		// root is negative and is clamped to zero, which reports an immediate hit.
		time = -tca - Fixed.Sqrt(thc2);
		if (time < Fixed.Zero) {
			time = Fixed.Zero;
		}

		return true;
	}

	/// <summary>
	/// Valid means the sphere center is outside the box footprint; Inside means the center lies
	/// within it.
	/// </summary>
	public enum Intersection {
		None = 0,
		Valid = 1,
		Inside = 2,
	}

	private static bool _DoSpherePreTest(Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity,
		Fixed3 cubePos, FixedQuat cubeRot, Fixed3 cubeExtents,
		out Fixed3 adjustedSpherePos, out Fixed3 reflectionNormal) {

		// Treats the box as a sphere whose radius is its largest extent, for a coarse first test.
		Fixed maxExtent = Fixed.Max(Fixed.Max(cubeExtents.x, cubeExtents.y), cubeExtents.z);
		return SphereIntersectsStaticSphere(
			spherePos, sphereRadius, sphereVelocity,
			cubePos, maxExtent, out adjustedSpherePos, out reflectionNormal);
	}

	public static bool SphereIntersectsStaticCube(Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity,
		Fixed3 cubePos, FixedQuat cubeRot, Fixed3 cubeExtents,
		out Fixed3 adjustedSpherePos, out Fixed3 reflectionNormal) {

		Fixed3 originalPos = spherePos;
		// The coarse test's adjusted position goes into the box test; when the coarse test misses,
		// that position is spherePos itself. The box test then overwrites the coarse test's
		// normal.
		bool preTestIntersect = _DoSpherePreTest(spherePos, sphereRadius, sphereVelocity, cubePos, cubeRot, cubeExtents,
				out originalPos, out reflectionNormal);

		Fixed3 intersectPos = Fixed3.zero;
		Intersection result = StaticSphereIntersectsStaticCube(
			originalPos, sphereRadius, sphereVelocity, cubePos, cubeRot, cubeExtents,
			out intersectPos, out reflectionNormal);
		switch (result) {
			case Intersection.Valid:
				// Valid: the center is pushed out to one sphere radius from the contact point, on
				// the center's side.
				adjustedSpherePos = intersectPos + (originalPos-intersectPos).normalized * sphereRadius;
				break;
			case Intersection.Inside:
				// Inside: the center is past the surface point, so it is placed one radius beyond
				// that point, on the side away from where it was.
				adjustedSpherePos = intersectPos + (intersectPos-originalPos).normalized * sphereRadius;
				break;
			default:
				// On a box miss the coarse result is kept if it hit; the normal stays zero, as set
				// by the box test.
				if (preTestIntersect) {
					adjustedSpherePos = originalPos;
				}
				else {
					adjustedSpherePos = spherePos;
				}

				break;
		}

		// Returns true when either test hit.
		return result != Intersection.None || preTestIntersect;
	}

	public static Intersection StaticSphereIntersectsStaticCube(Fixed3 spherePos, Fixed sphereRadius,
		Fixed3 sphereVelocity, Fixed3 cubePos, FixedQuat cubeRot, Fixed3 cubeExtents,
		out Fixed3 intersectPos, out Fixed3 intersectNormal) {

		// get the relative position of the sphere then rotate it
		Fixed3 sphereRelPos = spherePos - cubePos;
		// Only yaw is used. The sphere position and velocity are rotated about the cube center in
		// XZ by eulerAngles.y, which makes the box an axis-aligned rectangle; the rectangle test
		// ignores y.
		Fixed turnAmount = cubeRot.eulerAngles.y;
		if (Fixed.Zero != turnAmount) {
			spherePos = cubePos + Fixed3.RotateXZ(sphereRelPos, turnAmount);
			sphereVelocity = Fixed3.RotateXZ(sphereVelocity, turnAmount);
		}
		// cubeExtents x and z act as half-widths around the center; for example, center x 5 with
		// extent 2 spans 3 to 7.
		Fixed2 rectMin = new Fixed2((cubePos.x - cubeExtents[0]), (cubePos.z - cubeExtents[2]));
		Fixed2 rectMax = new Fixed2((cubePos.x + cubeExtents[0]), (cubePos.z + cubeExtents[2]));

		// test for the sphere's intersection with the cube
		AABBSide intersectSide = AABBSide.None;
		if (_SphereIntersectsAABB(spherePos, sphereRadius, rectMin, rectMax, out intersectSide)) {

			// we intersected, now get the closest intersection point on the box
			Intersection intersection = Intersection.Valid;
			// When no side is reported, the center is inside the rectangle, so the nearest edge is
			// found by casting back along the velocity.
			if (AABBSide.None == intersectSide) {
				intersectPos = _ClosestPointInAABB(spherePos, sphereVelocity, rectMin, rectMax, out intersectSide);
				intersection = Intersection.Inside;
			}
			else {
				intersectPos = _ClosestPointOnAABB(spherePos, rectMin, rectMax);
			}

			// now get the intersection normal
			switch (intersectSide) {
				// Top is the max-z edge, Bottom the min-z edge, Left the min-x edge and Right the
				// max-x edge, as assigned in _SphereIntersectsAABB.
				case AABBSide.Top:
					intersectNormal = Fixed3.forward;
					break;
				case AABBSide.Bottom:
					intersectNormal = Fixed3.back;
					break;
				case AABBSide.Left:
					intersectNormal = Fixed3.left;
					break;
				case AABBSide.Right:
					intersectNormal = Fixed3.right;
					break;
				default:
					intersectNormal = Fixed3.zero;
					break;
			}

			// reverse the cube rotation on the hit normal and intersectPos, if any
			if (Fixed.Zero != turnAmount) {
				Fixed3 intersectRelPos = intersectPos - cubePos;
				intersectPos = cubePos + Fixed3.RotateXZ(intersectRelPos, -turnAmount);
				intersectNormal = Fixed3.RotateXZ(intersectNormal, -turnAmount);
			}

			return intersection;
		}
		else {
			intersectPos = Fixed3.zero;
			intersectNormal = Fixed3.zero;
		}

		return Intersection.None;
	}

	private static Fixed _Squared(Fixed v) {
		return v * v;
	}

	private enum AABBSide {
		None = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		Bottom = 4,
	}

	/// <summary>
	/// Starts from the squared radius and subtracts the squared overshoot on each axis that lies
	/// outside its range, so a positive remainder means the closest rectangle point is strictly
	/// within the radius. The side is the axis with the larger overshoot, and x wins ties. Example:
	/// x range 0 to 2, z range 0 to 2, center (3, y, 2.5) gives overshoots 1 and 0.25 and side
	/// Right; radius 1 leaves -0.25 (a miss) and radius 2 leaves 2.75 (a hit). A center inside
	/// overshoots nothing and returns true with None for any non-zero radius.
	/// </summary>
	private static bool _SphereIntersectsAABB(Fixed3 pos, Fixed radius, Fixed2 aabbMin, Fixed2 aabbMax, out AABBSide aabbSide) {
		aabbSide = AABBSide.None;
		Fixed maxSquared = Fixed.Zero;
		Fixed squaredDistance = _Squared(radius);

		if (pos.x < aabbMin[0]) {
			Fixed squared = _Squared(pos.x - aabbMin[0]);
			if (squared > maxSquared) {
				maxSquared = squared;
				aabbSide = AABBSide.Left;
			}

			squaredDistance -= squared;
		}
		else if (pos.x > aabbMax[0]) {
			Fixed squared = _Squared(pos.x - aabbMax[0]);
			if (squared > maxSquared) {
				maxSquared = squared;
				aabbSide = AABBSide.Right;
			}

			squaredDistance -= squared;
		}
		if (pos.z < aabbMin[1]) {
			Fixed squared = _Squared(pos.z - aabbMin[1]);
			if (squared > maxSquared) {
				maxSquared = squared;
				aabbSide = AABBSide.Bottom;
			}

			squaredDistance -= squared;
		}
		else if (pos.z > aabbMax[1]) {
			Fixed squared = _Squared(pos.z - aabbMax[1]);
			if (squared > maxSquared) {
				maxSquared = squared;
				aabbSide = AABBSide.Top;
			}

			squaredDistance -= squared;
		}

		return (Fixed.Zero < squaredDistance);
	}

	/// <summary>
	/// Clamps x and z into the rectangle and keeps y, giving the nearest point on or inside it.
	/// </summary>
	private static Fixed3 _ClosestPointOnAABB(Fixed3 pos, Fixed2 aabbMin, Fixed2 aabbMax) {
		Fixed3 p = pos;
		Fixed v = pos.x;
		v = Fixed.Max(v, aabbMin[0]);
		v = Fixed.Min(v, aabbMax[0]);
		p.x = v;

		v = pos.z;
		v = Fixed.Max(v, aabbMin[1]);
		v = Fixed.Min(v, aabbMax[1]);
		p.z = v;

		return p;
	}

	/// <summary>
	/// Casts a ray from pos opposite to dir against four edge planes and keeps the nearest reported
	/// hit by squared distance. Index i maps to AABBSide i + 1.
	/// </summary>
	private static Fixed3 _ClosestPointInAABB(Fixed3 pos, Fixed3 dir, Fixed2 aabbMin, Fixed2 aabbMax, out AABBSide aabbSide) {
		// ray based
		Fixed3 invDir = -dir;

		Fixed3[] normals = new Fixed3[] {
			Fixed3.right, Fixed3.left, Fixed3.back, Fixed3.forward
		};

		Fixed3[] hitPos = new Fixed3[4];
		bool[] intersect = new bool[4];
		intersect[0] = Fixed3.RayPlaneIntersection(
			pos, invDir, new Fixed3(aabbMin[0], pos.y, aabbMin[1]), normals[0], out hitPos[0]);
		intersect[1] = Fixed3.RayPlaneIntersection(
				pos, invDir, new Fixed3(aabbMax[0], pos.y, aabbMax[1]), normals[1], out hitPos[1]);
		intersect[2] = Fixed3.RayPlaneIntersection(
				pos, invDir, new Fixed3(aabbMax[0], pos.y, aabbMax[1]), normals[2], out hitPos[2]);
		intersect[3] = Fixed3.RayPlaneIntersection(
				pos, invDir, new Fixed3(aabbMin[0], pos.y, aabbMin[1]), normals[3], out hitPos[3]);

		// Starts at MaxValue so the first reported hit always replaces it. If no plane reports a
		// hit, index 0 (Left) and hitPos[0] are returned.
		Fixed minDistance = Fixed.MaxValue;
		int closestIndex = 0;
		for (int i = 0; i < 4; ++i) {
			if (intersect[i]) {
				Fixed distance = (pos - hitPos[i]).sqrMagnitude;
				if (distance < minDistance) {
					minDistance = distance;
					closestIndex = i;
				}
			}
		}

		aabbSide = (AABBSide)(closestIndex + 1);
		return hitPos[closestIndex];
	}
}
