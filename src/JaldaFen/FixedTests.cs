/*
 * Compares Unity's float math types with the Fixed, Fixed2, Fixed3, FixedQuat and FixedObject
 * types by logging each pair of results to the Unity console for a person to read. Run first logs
 * the angle-conversion constants and the arc functions, then repeats the four per-type runs
 * _NUM_TESTS times. Each run draws random floats from UnityEngine.Random, converts the same values
 * to fixed form, applies matching operations to both, and logs them one after the other. Nothing
 * is asserted; only the Deg2Rad and Rad2Deg checks print a true or false result.
 */
using System;
using UnityEngine;

namespace JaldaFen
{
	public class FixedTests
	{
		/// <summary>
		/// Bounds each random vector component and scalar to [-10000, 10000], so a product such as
		/// a * s can reach 10,000 × 10,000 = 100,000,000 per component before it is passed to
		/// Fixed3 arithmetic.
		/// </summary>
		static float _MAX = 10000;
		/// <summary>
		/// Static initializers run in textual order, so _MAX must stay declared above this line; if
		/// the two were swapped, _MIN would read _MAX as 0 and become 0.
		/// </summary>
		static float _MIN = -_MAX;
		/// <summary>
		/// Each pass draws fresh random values, so raising this count logs more independent samples
		/// rather than repeating the same ones.
		/// </summary>
		static int _NUM_TESTS = 1;


		#region UTILITIES

		static float _RandomFloat()
		{
			return UnityEngine.Random.Range(_MIN, _MAX);
		}

		/// <summary>
		/// Keeps inputs in [0, 1], which is inside the domain of Asin and Acos and a valid
		/// interpolation factor for every Lerp and Slerp below.
		/// </summary>
		static float _RandomUnitFloat()
		{
			return UnityEngine.Random.Range(0f, 1f);
		}

		/// <summary>
		/// Spans more than a full turn each way, so the Euler inputs include negative and wrapped
		/// angles.
		/// </summary>
		static float _RandomAngleDegrees()
		{
			return UnityEngine.Random.Range(-360f, 360f);
		}

		static float _RandomAngleRadians()
		{
			return UnityEngine.Random.Range(-Mathf.PI * 2f, Mathf.PI * 2f);
		}

		static string _PrintFloat(float f)
		{
			// Always prints ten decimals, more than a float's roughly seven significant digits, so
			// float rounding shows in the trailing digits; the decimal separator follows the
			// current culture.
			return f.ToString("0.0000000000");
		}

		static string _PrintV2(Vector2 v)
		{
			return "(" + _PrintFloat(v.x) + ", " + _PrintFloat(v.y) + ")";
		}

		static string _PrintV3(Vector3 v)
		{
			return "(" + _PrintFloat(v.x) + ", " + _PrintFloat(v.y) + ", " + _PrintFloat(v.z) + ")";
		}

		static string _PrintQ(Quaternion q)
		{
			// Prints w last, in the same x, y, z, w order as Unity's quaternion fields.
			return "(" + _PrintFloat(q.x) + ", " + _PrintFloat(q.y) + ", " + _PrintFloat(q.z) + ", " + _PrintFloat(q.w) + ")";
		}

		#endregion

		#region MAIN ACCESSOR

		public static void Run()
		{
			Debug.Log("***** FIXED TESTS *****");

			// SANITY CHECKS: ANGLE CONVERSIONS
			Fixed targetDegrees = new Fixed(180); // Degrees
			// Holds Pi / 180, the radians-per-degree factor, so it is the value Fixed.Deg2Rad is
			// compared against.
			Fixed targetDeg2Rad = Fixed.Pi / targetDegrees;
			// Both targets are compared with == rather than within a tolerance, so a stored
			// constant that differs from this division in its last unit prints false.
			Fixed targetRad2Deg = targetDegrees / Fixed.Pi;
			Debug.Log("[System][Deg2Rad] " + _PrintFloat(Mathf.Deg2Rad));
			Debug.Log("[Fixed][Deg2Rad] " + Fixed.Deg2Rad.ToString());
			Debug.Log("[Fixed][Deg2Rad == Pi/180] " + ((Fixed.Deg2Rad == targetDeg2Rad) ? "true" : "false"));
			Debug.Log("[System][Rad2Deg] " + _PrintFloat(Mathf.Rad2Deg));
			Debug.Log("[Fixed][Rad2Deg] " + Fixed.Rad2Deg.ToString());
			Debug.Log("[Fixed][Rad2Deg == 180/Pi] " + ((Fixed.Rad2Deg == targetRad2Deg) ? "true" : "false"));

			// SANITY CHECKS: ARC-CONVERSIONS
			float rsU = _RandomUnitFloat();
			// For rsU in [0, 1], Acos equals Pi/2 minus Asin, which gives a cross-check: rsU = 0.5
			// yields asin ≈ 0.5236 and acos ≈ 1.0472, summing to ≈ 1.5708, while atan ≈ 0.4636.
			float rsaR = Mathf.Asin(rsU);
			float rcaR = Mathf.Acos(rsU);
			float rtaR = Mathf.Atan(rsU);
			// The fixed functions receive the converted value, so any rounding in the
			// float-to-Fixed cast is included in the logged difference.
			Fixed fsU = (Fixed) rsU;
			Fixed fsaR = Fixed.Asin(fsU);
			Fixed fcaR = Fixed.Acos(fsU);
			Fixed ftaR = Fixed.Atan(fsU);
			Debug.Log("[System][aSin] " + _PrintFloat(rsaR));
			Debug.Log("[Fixed][aSin] " + fsaR.ToString());
			Debug.Log("[System][aCos] " + _PrintFloat(rcaR));
			Debug.Log("[Fixed][aCos] " + fcaR.ToString());
			Debug.Log("[System][aTan] " + _PrintFloat(rtaR));
			Debug.Log("[Fixed][aTan] " + ftaR.ToString());

			// RUN
			for(int i = 0; i < _NUM_TESTS; i++)
			{
				Debug.Log("[FixedTests][RUN " + (i + 1).ToString() + "]");
				_DoFixed2Run();
				_DoFixed3Run();
				_DoFixedQuatRun();
				_DoFixedObjectRun();
			}
		}

		#endregion

		#region TESTS

		static void _DoFixed2Run()
		{
			Debug.Log("***** FIXED2 TESTS *****");

			// RANDOM VALUES
			Vector2 rA = new Vector2(_RandomFloat(), _RandomFloat());
			Vector2 rB = new Vector2(_RandomFloat(), _RandomFloat());
			float rS = _RandomFloat();
			float rD = _RandomUnitFloat();
			// Built from the same Vector2 values, so both sides start from identical inputs apart
			// from conversion rounding.
			Fixed2 fA = new Fixed2(rA);
			Fixed2 fB = new Fixed2(rB);
			Fixed fS = (Fixed)rS;
			Fixed fD = (Fixed)rD;
			Debug.Log("[System][float] a:" + _PrintV2(rA) + " b:" + _PrintV2(rB) + " s:" + _PrintFloat(rS) + " d:" + _PrintFloat(rD));
			Debug.Log("[Fixed2][fixed] a:" + fA.ToString() + " b:" + fB.ToString() + " s:" + fS.ToString() + " d:" + fD.ToString());

			// INTERPOLATE
			Vector2 rabI = Vector2.Lerp(rA, rB, rD);
			// With a = (0, 0), b = (10, 20) and d = 0.25, both sides should give (2.5, 5); the
			// interpolation runs before normalising, so it uses the raw vectors.
			Fixed2 fabI = Fixed2.Lerp(fA, fB, fD);
			Debug.Log("[System][a lerp b by d] " + _PrintV2(rabI));
			Debug.Log("[Fixed2][a lerp b by d] " + fabI.ToString());

			// NORMALISE
			rA.Normalize();
			// Normalises in place, so the Dot and Reflect steps below work on unit vectors rather
			// than the random raw ones.
			fA.Normalize();
			Debug.Log("[System][a normalised] " + _PrintV2(rA));
			Debug.Log("[Fixed2][a normalised] " + fA.ToString());
			fB.Normalize();
			rB.Normalize();
			Debug.Log("[System][b normalised] " + _PrintV2(rB));
			Debug.Log("[Fixed2][b normalised] " + fB.ToString());

			// DOT
			float rdAB = Vector2.Dot(rA, rB);
			// For two unit vectors this is the cosine of the angle between them, so it must lie in
			// [-1, 1].
			Fixed fdAB = Fixed2.Dot(fA, fB);
			Debug.Log("[System][ab dot] " + _PrintFloat(rdAB));
			Debug.Log("[Fixed2][ab dot] " + fdAB.ToString());

			// REFLECT
			Vector2 rReflectAB = Vector2.Reflect(rA, rB);
			// Unity computes a - 2·dot(b, a)·b; for a = (0.6, -0.8) and b = (0, 1) the dot is
			// -0.8, giving (0.6, 0.8).
			Fixed2 fReflectAB = Fixed2.Reflect(fA, fB);
			Debug.Log("[System][reflect a by b] " + _PrintV2(rReflectAB));
			Debug.Log("[Fixed2][reflect a by b] " + fReflectAB.ToString());
		}

		/// <summary>
		/// Every step up to the final normalisation uses the raw vectors, whose components reach
		/// ±10000.
		/// </summary>
		static void _DoFixed3Run()
		{
			Debug.Log("***** FIXED3 TESTS *****");

			// RANDOM VALUES
			Vector3 rA = new Vector3(_RandomFloat(), _RandomFloat(), _RandomFloat());
			Vector3 rB = new Vector3(_RandomFloat(), _RandomFloat(), _RandomFloat());
			float rS = _RandomFloat();
			float rD = _RandomUnitFloat();
			Fixed3 fA = new Fixed3(rA);
			Fixed3 fB = new Fixed3(rB);
			Fixed fS = (Fixed)rS;
			Fixed fD = (Fixed)rD;
			Debug.Log("[System][float] a:" + _PrintV3(rA) + " b:" + _PrintV3(rB) + " s:" + _PrintFloat(rS) + " d:" + _PrintFloat(rD));
			Debug.Log("[Fixed3][fixed] a:" + fA.ToString() + " b:" + fB.ToString() + " s:" + fS.ToString() + " d:" + fD.ToString());

			// ADD
			Vector3 raB = rA + rB;
			Fixed3 faB = fA + fB;
			Debug.Log("[System][a + b] " + _PrintV3(raB));
			Debug.Log("[Fixed3][a + b] " + faB.ToString());

			// SUB
			Vector3 rasB = rA - rB;
			Fixed3 fasB = fA - fB;
			Debug.Log("[System][a - b] " + _PrintV3(rasB));
			Debug.Log("[Fixed3][a - b] " + fasB.ToString());

			// MULT-A
			Vector3 raxS = rA * rS;
			Fixed3 faxS = fA * fS;
			Debug.Log("[System][a * s] " + _PrintV3(raxS));
			Debug.Log("[Fixed3][a * s] " + faxS.ToString());

			// MULT-B
			Vector3 rbxS = rB * rS;
			Fixed3 fbxS = fB * fS;
			Debug.Log("[System][b * s] " + _PrintV3(rbxS));
			Debug.Log("[Fixed3][b * s] " + fbxS.ToString());

			// DIV-A
			Vector3 razS = rA / rS;
			// rS can land arbitrarily close to zero, and then the quotient components become very
			// large on both sides.
			Fixed3 fazS = fA / fS;
			Debug.Log("[System][a / s] " + _PrintV3(razS));
			Debug.Log("[Fixed3][a / s] " + fazS.ToString());

			// DIV-B
			Vector3 rbzS = rB / rS;
			Fixed3 fbzS = fB / fS;
			Debug.Log("[System][b / s] " + _PrintV3(rbzS));
			Debug.Log("[Fixed3][b / s] " + fbzS.ToString());

			// MAGNITUDE
			float rmA = rA.magnitude;
			// The square root of x² + y² + z²; for (3, 4, 0) this is 5, and with components up to
			// 10000 the sum under the root reaches 3×10^8.
			Fixed fmA = fA.magnitude;
			Debug.Log("[System][a magnitude] " + _PrintFloat(rmA));
			Debug.Log("[Fixed3][a magnitude] " + fmA.ToString());
			float rmB = rB.magnitude;
			Fixed fmB = fB.magnitude;
			Debug.Log("[System][b magnitude] " + _PrintFloat(rmB));
			Debug.Log("[Fixed3][b magnitude] " + fmB.ToString());

			// DISTANCE
			float rdA0B = Vector3.Distance(rA, rB);
			// The magnitude of a - b, whose components can reach 20000 here.
			Fixed fdA0B = Fixed3.Distance(fA, fB);
			Debug.Log("[System][ab distance] " + _PrintFloat(rdA0B));
			Debug.Log("[Fixed3][ab distance] " + fdA0B.ToString());

			// DOT
			float rdAoB = Vector3.Dot(rA, rB);
			Fixed fdAoB = Fixed3.Dot(fA, fB);
			Debug.Log("[System][a dot b] " + _PrintFloat(rdAoB));
			Debug.Log("[Fixed3][a dot b] " + fdAoB.ToString());


			// CROSS
			Vector3 rcA0B = Vector3.Cross(rA, rB);
			// For a = (1, 0, 0) and b = (0, 1, 0) both sides should give (0, 0, 1); on raw inputs
			// each component can reach 2×10^8.
			Fixed3 fcA0B = Fixed3.Cross(fA, fB);
			Debug.Log("[System][a cross b] " + _PrintV3(rcA0B));
			Debug.Log("[Fixed3][a cross b] " + fcA0B.ToString());

			// INTERPOLATE
			Vector3 rabI = Vector3.Lerp(rA, rB, rD);
			Fixed3 fabI = Fixed3.Lerp(fA, fB, fD);
			Debug.Log("[System][a lerp b by d] " + _PrintV3(rabI));
			Debug.Log("[Fixed3][a lerp b by d] " + fabI.ToString());

			// PROJECT
			Vector3 rpAoB = Vector3.ProjectOnPlane(rA, rB);
			// Removes the part of a that lies along b, leaving a vector perpendicular to b; for a
			// = (1, 2, 3) and b = (0, 0, 5) this gives (1, 2, 0).
			Fixed3 fpAoB = Fixed3.ProjectOnPlane(fA, fB);
			Debug.Log("[System][project a on b] " + _PrintV3(rpAoB));
			Debug.Log("[Fixed3][project a on b] " + fpAoB.ToString());

			// NORMALISE
			rA.Normalize();
			fA.Normalize();
			Debug.Log("[System][a normalised] " + _PrintV3(rA));
			Debug.Log("[Fixed3][a normalised] " + fA.ToString());
			fB.Normalize();
			rB.Normalize();
			Debug.Log("[System][b normalised] " + _PrintV3(rB));
			Debug.Log("[Fixed3][b normalised] " + fB.ToString());
		}

		static void _DoFixedQuatRun()
		{
			Debug.Log("***** FIXEDQUAT TESTS *****");

			// RANDOM VALUES
			float[] rE = new float[6] {_RandomAngleDegrees(), _RandomAngleDegrees(), _RandomAngleDegrees(), _RandomAngleDegrees(), _RandomAngleDegrees(), _RandomAngleDegrees()};
			// Both quaternions are built from the same six random angles that are fed to
			// FixedQuat.Euler below, so a mismatch can come from the Euler construction itself.
			Quaternion rA = Quaternion.Euler(rE[0], rE[1], rE[2]);
			Quaternion rB = Quaternion.Euler(rE[3], rE[4], rE[5]);
			float rS = _RandomAngleDegrees();
			float rD = _RandomUnitFloat();
			FixedQuat fA = FixedQuat.Euler((Fixed)rE[0], (Fixed)rE[1], (Fixed)rE[2]);
			FixedQuat fB = FixedQuat.Euler((Fixed)rE[3], (Fixed)rE[4], (Fixed)rE[5]);
			Fixed fS = (Fixed)rS;
			Fixed fD = (Fixed)rD;
			Debug.Log("[System][float] a:" + _PrintQ(rA) + " b:" + _PrintQ(rB) + " s:" + _PrintFloat(rS) + " d:" + _PrintFloat(rD));
			Debug.Log("[FixedQuat][fixed] a:" + fA.ToString() + " b:" + fB.ToString() + " s:" + fS.ToString() + " d:" + fD.ToString());

			// EULERANGLES
			Vector3 reA = rA.eulerAngles;
			// Several angle triples describe one rotation and Unity reports each angle in [0,
			// 360), so this output is compared with Unity's result rather than with rE.
			Fixed3 feA = fA.eulerAngles;
			Debug.Log("[System][a eulerAngles] " + _PrintV3(reA));
			Debug.Log("[FixedQuat][a eulerAngles] " + feA.ToString());

			// INVERSE
			Quaternion riA = Quaternion.Inverse(rA);
			FixedQuat fiA = FixedQuat.Inverse(fA);
			Debug.Log("[System][a inverse] " + _PrintQ(riA));
			Debug.Log("[FixedQuat][a inverse] " + fiA.ToString());

			// FROMTO
			Vector3 rft0 = new Vector3(_RandomUnitFloat(), _RandomUnitFloat(), _RandomUnitFloat()).normalized;
			Vector3 rft1 = new Vector3(_RandomUnitFloat(), _RandomUnitFloat(), _RandomUnitFloat()).normalized;
			Fixed3 fft0 = (Fixed3) rft0;
			Fixed3 fft1 = (Fixed3) rft1;
			Quaternion rsft = Quaternion.FromToRotation(rft0, rft1);
			FixedQuat fsft = FixedQuat.FromToRotation(fft0, fft1);
			Debug.Log("[System][fromTo] " + _PrintQ(rsft));
			Debug.Log("[FixedQuat][fromTo] " + fsft.ToString());

			// LOOKROT
			Quaternion rlr = Quaternion.LookRotation(rft0, rft1);
			FixedQuat flr = FixedQuat.LookRotation(fft0, fft1);
			Debug.Log("[System][lookRotation] " + _PrintQ(rlr));
			Debug.Log("[FixedQuat][lookRotation] " + flr.ToString());

			// ANGLEAXIS
			Quaternion raaU = Quaternion.AngleAxis(rS, new Vector3(0, 1, 0));
			Quaternion raaL = Quaternion.AngleAxis(rS, new Vector3(-1, 0, 0));
			Quaternion raaF = Quaternion.AngleAxis(rS, new Vector3(0, 0, 1));
			Debug.Log("[System][angle axis] up:" + _PrintQ(raaU) + " left:" + _PrintQ(raaL) + " forward:" + _PrintQ(raaF));
			FixedQuat faaU = FixedQuat.AngleAxis((Fixed)rS, new Fixed3(Fixed.Zero, Fixed.One, Fixed.Zero));
			FixedQuat faaL = FixedQuat.AngleAxis((Fixed)rS, new Fixed3(-Fixed.One, Fixed.Zero, Fixed.Zero));
			FixedQuat faaF = FixedQuat.AngleAxis((Fixed)rS, new Fixed3(Fixed.Zero, Fixed.Zero, Fixed.One));
			Debug.Log("[FixedQuat][angle axis] up:" + faaU.ToString() + " left:" + faaL.ToString() + " forward:" + faaF.ToString());

			// MULT-QUAT
			Quaternion raqB = rA * rB;
			// Quaternion multiplication is not commutative, so both a * b and b * a are logged.
			FixedQuat faqB = fA * fB;
			Debug.Log("[System][a * b] " + _PrintQ(raqB));
			Debug.Log("[FixedQuat][a * b] " + faqB.ToString());
			Quaternion rbqA = rB * rA;
			FixedQuat fbqA = fB * fA;
			Debug.Log("[System][b * a] " + _PrintQ(rbqA));
			Debug.Log("[FixedQuat][b * a] " + fbqA.ToString());

			// MULT-VECTOR
			Vector3 raxV = rA * new Vector3(0, 1, 0);
			Fixed3 faxV = fA * new Fixed3(Fixed.Zero, Fixed.One, Fixed.Zero);
			Debug.Log("[System][a * up] " + _PrintV3(raxV));
			Debug.Log("[FixedQuat][a * up] " + faxV.ToString());
			Vector3 rbxV = rB * new Vector3(0, 0, 1);
			Fixed3 fbxV = fB * new Fixed3(Fixed.Zero, Fixed.Zero, Fixed.One);
			Debug.Log("[System][b * forward] " + _PrintV3(rbxV));
			Debug.Log("[FixedQuat][b * forward] " + fbxV.ToString());

			// DOT
			float rdAoB = Quaternion.Dot(rA, rB);
			// The absolute value is the cosine of half the angle between the rotations; q and -q
			// are the same rotation, so the sign alone does not mean the results disagree.
			Fixed fdAoB = FixedQuat.Dot(fA, fB);
			Debug.Log("[System][a dot b] " + _PrintFloat(rdAoB));
			Debug.Log("[FixedQuat][a dot b] " + fdAoB.ToString());

			// INTERPOLATE
			Quaternion rabI = Quaternion.Lerp(rA, rB, rD);
			FixedQuat fabI = FixedQuat.Lerp(fA, fB, fD);
			Debug.Log("[System][a lerp b by d] " + _PrintQ(rabI));
			Debug.Log("[FixedQuat][a lerp b by d] " + fabI.ToString());
			Quaternion rabS = Quaternion.Slerp(rA, rB, rD);
			FixedQuat fabS = FixedQuat.Slerp(fA, fB, fD);
			Debug.Log("[System][a slerp b by d] " + _PrintQ(rabS));
			Debug.Log("[FixedQuat][a slerp b by d] " + fabS.ToString());
		}

		static void _DoFixedObjectRun()
		{
			Debug.Log("***** FIXEDOBJECT TESTS *****");

			GameObject rO = new GameObject();
			Transform rT = rO.transform;
			// FixedObject is added as a component to a second GameObject, so each side gets its
			// own object and neither affects the other.
			FixedObject fO = new GameObject().AddComponent<FixedObject>();

			// INIT VECTORS
			Vector3 rV = new Vector3(_RandomUnitFloat(), _RandomUnitFloat(), _RandomUnitFloat()).normalized;
			Fixed3 fV = (Fixed3) rV;
			Vector3 rV1 = new Vector3(_RandomUnitFloat(), _RandomUnitFloat(), _RandomUnitFloat()).normalized;
			Fixed3 fV1 = (Fixed3) rV1;

			// FORWARD
			rT.forward = rV;
			// Each axis assignment rebuilds the rotation, so the later up and right settings
			// override earlier ones; all three axes are logged after each step to show the
			// knock-on change.
			fO.forward = fV;
			Debug.Log("[GameObject][forward] f" + _PrintV3(rT.forward) + " u" + _PrintV3(rT.up) + " r" + _PrintV3(rT.right) + " [" + _PrintQ(rT.rotation) + "]");
			Debug.Log("[FixedObject][forward] f" + fO.forward.ToString() + " u" + fO.up.ToString() + " r" + fO.right.ToString() +  " [" + fO.rotation.ToString() + "]");

			// UP
			rT.up = rV1;
			fO.up = fV1;
			Debug.Log("[GameObject][up] f" + _PrintV3(rT.forward) + " u" + _PrintV3(rT.up) + " r" + _PrintV3(rT.right)  + " [" + _PrintQ(rT.rotation) + "]");
			Debug.Log("[FixedObject][up] f" + fO.forward.ToString() + " u" + fO.up.ToString() + " r" + fO.right.ToString()  + " [" + fO.rotation.ToString() + "]");

			// RIGHT
			rT.right = rV1;
			// Right is set to the same vector as up was just before, which turns the right axis
			// onto the previous up direction and moves the other axes along with it.
			fO.right = fV1;
			Debug.Log("[GameObject][right] f" + _PrintV3(rT.forward) + " u" + _PrintV3(rT.up) + " r" + _PrintV3(rT.right)  + " [" + _PrintQ(rT.rotation) + "]");
			Debug.Log("[FixedObject][right] f" + fO.forward.ToString() + " u" + fO.up.ToString() + " r" + fO.right.ToString()  + " [" + fO.rotation.ToString() + "]");

			// DESTROY TEST OBJS
			GameObject.Destroy(rO);
			rO = null;
			rT = null;
			GameObject.Destroy(fO.gameObject);
			fO = null;

		}

		#endregion

	}

}
