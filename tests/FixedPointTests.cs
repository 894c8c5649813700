/*
 * Checks the Fixed number type, and the vector, quaternion, spring and random types built on it,
 * against double math and the engine's float types. D turns a Fixed back into a double by dividing
 * its raw value by 2^32, and Near compares against that decoded value, so each tolerance is
 * measured on what the Fixed really holds. The self-test case runs FixedTests through Play.Log and
 * pairs each engine reference line with the line after it. The other cases call the Fixed API
 * directly with chosen inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using JaldaFen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FixedPointTests
    {
        /// <summary>
        /// Default tolerance for Near, used by the trigonometric cases. At 2^-32 per raw step it
        /// allows about 4295 steps of error.
        /// </summary>
        const double Eps = 1e-6;

        /// <summary>
        /// Treats RawValue as a count of 2^-32 units: a raw value of 6442450944 gives 1.5.
        /// </summary>
        static double D(Fixed f) => f.RawValue / 4294967296.0;

        /// <summary>
        /// Passes when the two differ by at most tolerance. A tolerance of 0 demands an exact
        /// match, which add, subtract, modulo, negate and decrement rely on.
        /// </summary>
        static void Near(double expected, Fixed actual, double tolerance = Eps) =>
            Assert.True(Math.Abs(expected - D(actual)) <= tolerance, $"expected {expected}, got {D(actual)}");

        [Fact]
        public void SelfTestLogShowsExactConstantsAndMatchingPairs()
        {
            // The invariant culture keeps '.' as the decimal mark in the log, which the number
            // patterns in Groups and the parsing with InvariantCulture expect.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Seeds the engine's global random generator, so any engine-side draws in the
            // self-test repeat from run to run.
            UnityEngine.Random.InitState(12345);
            // One trimmed entry per log line, so Contains and StartsWith ignore surrounding
            // whitespace.
            string[] lines = Play.Log(FixedTests.Run).Split('\n').Select(l => l.Trim()).ToArray();

            Assert.Contains("[Fixed][Deg2Rad == Pi/180] true", lines);
            Assert.Contains("[Fixed][Rad2Deg == 180/Pi] true", lines);

            // Strips the leading bracketed tags such as "[System][name]", so only the numbers are
            // left for Groups.
            Regex label = new Regex(@"^(\[[^\]]*\])+\s*");
            int pairs = 0;
            // The i + 1 bound keeps room for the result line that pairs with each reference line.
            for (int i = 0; i + 1 < lines.Length; i++)
            {
                // Only [System] and [GameObject] lines are reference values. The line after each
                // one is taken as its Fixed counterpart.
                if (!lines[i].StartsWith("[System]") && !lines[i].StartsWith("[GameObject]"))
                    continue;
                List<double[]> expected = Groups(label.Replace(lines[i], ""));
                List<double[]> actual = Groups(label.Replace(lines[i + 1], ""));
                // A different group count means the two lines print differently shaped values, so
                // the pair fails before any number is compared.
                Assert.True(expected.Count == actual.Count, lines[i] + " | " + lines[i + 1]);
                // Setting forward: the engine keeps world up (LookRotation), FixedObject turns from
                // world forward (FromToRotation), so only the forward vector itself can agree there.
                int compared = lines[i].StartsWith("[GameObject][forward]") ? 1 : expected.Count;
                // Each group must agree within a relative 1e-4, or, if it has four numbers, agree
                // after negation.
                for (int g = 0; g < compared; g++)
                    Assert.True(Agree(expected[g], actual[g], 1) || (expected[g].Length == 4 && Agree(expected[g], actual[g], -1)),
                        lines[i] + " | " + lines[i + 1]);
                pairs++;
            }
            // At least 40 pairs must be found, so a log that lost most of its comparisons cannot
            // pass.
            Assert.True(pairs >= 40, "pairs: " + pairs);
        }

        // A "(...)" group or a lone number. q and -q are the same rotation, so a group of four
        // (a quaternion) may also agree negated: the engine's and FixedQuat's Lerp pick opposite signs.
        static List<double[]> Groups(string line) =>
            Regex.Matches(line, @"\(([^()]*)\)|-?\d+\.\d+").Select(m => Regex.Matches(m.Value, @"-?\d+\.\d+")
                .Select(n => double.Parse(n.Value, CultureInfo.InvariantCulture)).ToArray()).ToList();

        /// <summary>
        /// Applies sign to actual and allows 1e-4 scaled by |expected| once that is above 1. For
        /// example, expected 250 allows 0.025, while expected 0.3 allows 1e-4. Arrays of different
        /// lengths never agree.
        /// </summary>
        static bool Agree(double[] expected, double[] actual, int sign) =>
            expected.Length == actual.Length && expected.Zip(actual, (e, a) => Math.Abs(e - sign * a) <= 1e-4 * Math.Max(1, Math.Abs(e))).All(x => x);

        [Theory]
        [InlineData(3.25, -1.5)]
        [InlineData(300000000.0, 0.5)]
        [InlineData(9999.5, -9999.25)]
        [InlineData(1e-6, 1e4)]
        public void ArithmeticMatchesDouble(double a, double b)
        {
            // The inputs are converted to Fixed and then decoded, so da and db are the values
            // Fixed actually holds. This is why sum, difference, remainder and negation can be
            // held to exact equality.
            Fixed fa = (Fixed)a, fb = (Fixed)b;
            double da = D(fa), db = D(fb);
            // Product tolerance is relative: 300000000 × 0.5 = 1.5e8, so an error of up to 0.15 is
            // accepted.
            double tolerance = 1e-9 * Math.Max(1, Math.Abs(da * db));
            Near(da + db, fa + fb, 0);
            Near(da - db, fa - fb, 0);
            Near(da * db, fa * fb, tolerance);
            Near(da * db, Fixed.FastMul(fa, fb), tolerance);
            Near(da / db, fa / fb, 1e-9 * Math.Max(1, Math.Abs(da / db)));
            Near(da % db, fa % fb, 0);
            Near(-da, -fa, 0);
            Fixed dec = fa;
            // Prefix decrement must subtract exactly one and yield the new value.
            Near(da - 1, --dec, 0);
            Assert.Equal(da < db, fa < fb);
            // Only the sign of CompareTo is compared, since the size of its result is not part of
            // its contract.
            Assert.Equal(Math.Sign(da.CompareTo(db)), Math.Sign(fa.CompareTo(fb)));
        }

        [Fact]
        public void ConversionsRoundTrip()
        {
            // Casts to int and long cut toward zero, so -1.75 becomes -1, not -2.
            Assert.Equal(-42, (int)(Fixed)(-42));
            Assert.Equal(-1, (int)(Fixed)(-1.75m));
            Assert.Equal(-2000000000L, (long)new Fixed(-2e9));
            Assert.Equal(0.1f, (float)(Fixed)0.1f, 6);
            float implicitFloat = new Fixed(2.5m);
            Assert.Equal(2.5f, implicitFloat);
            // Near takes a Fixed, so 0.3m goes through an implicit conversion from decimal here.
            Near(0.3, 0.3m, 1e-9);
            Near(-123.456, (Fixed)(-123.456), 1e-9);
            // One millionth is about 4295 raw steps, so it must survive conversion as a nonzero
            // value.
            Assert.NotEqual(Fixed.Zero, (Fixed)0.000001m);
            Fixed f = (Fixed)(-98765.4321);
            // FromRaw applies no scaling, so rebuilding from RawValue gives an equal Fixed.
            Assert.Equal(f, Fixed.FromRaw(f.RawValue));
            // ToString(3) keeps three decimals, so Pi prints as 3.142.
            Assert.Equal("3.142", Fixed.Pi.ToString(3));
            // Exact equality: the constants must have the same raw values as the quotients
            // computed at run time.
            Assert.Equal(Fixed.Deg2Rad, Fixed.Pi / 180);
            Assert.Equal(Fixed.Rad2Deg, 180 / Fixed.Pi);
        }

        [Theory]
        [InlineData(0.0)]
        [InlineData(1e-6)]
        [InlineData(12345.678)]
        [InlineData(1e8)]
        [InlineData(-4.0)]
        public void SqrtMatchesMath(double x)
        {
            Fixed f = (Fixed)x;
            // A negative input is expected to give 0. The tolerance grows with sqrt|x|: for 1e8 it
            // is 1e-5.
            Near(x < 0 ? 0 : Math.Sqrt(D(f)), Fixed.Sqrt(f), 1e-9 * Math.Max(1, Math.Sqrt(Math.Abs(x))));
        }

        [Theory]
        [InlineData(-1.2)]
        [InlineData(-4.5)]
        [InlineData(7.0)]
        [InlineData(-25.0)]
        public void SinCosMatchMath(double a)
        {
            Fixed f = (Fixed)a;
            // Both the plain and the Fast variants must come within Eps of Math, including for
            // angles well past ±2π, such as -25.
            Near(Math.Sin(a), Fixed.Sin(f));
            Near(Math.Cos(a), Fixed.Cos(f));
            Near(Math.Sin(a), Fixed.FastSin(f));
            Near(Math.Cos(a), Fixed.FastCos(f));
        }

        [Theory]
        [InlineData(-1.0)]
        [InlineData(0.0)]
        [InlineData(0.25)]
        [InlineData(0.999)]
        [InlineData(1.0)]
        public void ArcFunctionsMatchMath(double x)
        {
            Fixed f = (Fixed)x;
            Near(Math.Asin(x), Fixed.Asin(f));
            Near(Math.Acos(x), Fixed.Acos(f));
            Near(Math.Atan(x), Fixed.Atan(f));
            // Multiplying by 5000 pushes the argument far past 1: 0.999 becomes 4995, where atan
            // is close to π/2.
            Near(Math.Atan(x * 5000), Fixed.Atan(f * 5000));
        }

        [Theory]
        [InlineData(1.0, 2.0)]
        [InlineData(3.0, -0.5)]
        [InlineData(-2.0, -7.0)]
        [InlineData(-0.001, 4.0)]
        [InlineData(0.0, -1.0)]
        [InlineData(5.0, 0.0)]
        [InlineData(-5.0, 0.0)]
        public void Atan2CoversAllQuadrants(double y, double x)
        {
            // The cases cover all four quadrants and the axes. For example, y = 0 with negative x
            // must give π, and x = 0 must give ±π/2.
            Near(Math.Atan2(y, x), Fixed.Atan2((Fixed)y, (Fixed)x));
        }

        [Theory]
        [InlineData(2.0, -10.0)]
        [InlineData(2.0, 5.5)]
        [InlineData(0.5, 2.2)]
        [InlineData(0.0, 2.2)]
        [InlineData(-3.0, 3.0)]
        [InlineData(1.7, 0.0)]
        public void PowMatchesMath(double b, double e)
        {
            // Covers negative and fractional exponents, a zero base and a zero exponent. A
            // negative base with an odd integer exponent must keep its sign: (-3)^3 = -27.
            Near(Math.Pow(b, e), Fixed.Pow((Fixed)b, (Fixed)e), 1e-8 * Math.Max(1, Math.Abs(Math.Pow(b, e))));
        }

        [Theory]
        [InlineData(2.7, 2.0)]
        [InlineData(-1.5, -2.0)]
        [InlineData(-3.0, -3.0)]
        public void FloorRoundsDown(double x, double expected)
        {
            // Floor rounds toward minus infinity: -1.5 gives -2, and an integer such as -3 stays
            // the same.
            Near(expected, Fixed.Floor((Fixed)x), 0);
        }

        [Fact]
        public void ClampAndLerpStayInRange()
        {
            Assert.Equal(Fixed.One, Fixed.Clamp(5, -1, 1));
            Assert.Equal(-Fixed.One, Fixed.Clamp(-5, -1, 1));
            Assert.Equal(Fixed.Half, Fixed.Clamp(Fixed.Half, -1, 1));
            Assert.Equal(Fixed.Zero, Fixed.Clamp01(-3));
            Assert.Equal(Fixed.One, Fixed.Clamp01(3));
            // 10 + 0.3 × (20 - 10) = 13.
            Near(13, Fixed.Lerp(10, 20, 0.3m), 1e-8);
            // t is clamped: 2 gives the end value and -1 gives the start value.
            Assert.Equal(new Fixed(20), Fixed.Lerp(10, 20, 2));
            Assert.Equal(new Fixed(10), Fixed.Lerp(10, 20, -1));
        }

        [Fact]
        public void VectorLengthCachesFlushOnWrite()
        {
            Fixed2 v2 = new Fixed2(3, 4);
            Assert.Equal(new Fixed(5), v2.magnitude);
            // A field write must show up in the next magnitude: (6,4) gives √(36+16) = √52.
            v2.x = 6;
            Assert.Equal(Fixed.Sqrt(52), v2.magnitude);
            // An indexer write as well: (6,8) gives 36 + 64 = 100.
            v2[1] = 8;
            Assert.Equal(new Fixed(100), v2.sqrMagnitude);
            v2.Normalize();
            Near(1, v2.magnitude, 1e-9);

            Fixed3 v3 = new Fixed3(1, 2, 2);
            Assert.Equal(new Fixed(3), v3.magnitude);
            // (1,2,0) gives 1 + 4 = 5.
            v3.z = 0;
            Assert.Equal(new Fixed(5), v3.sqrMagnitude);
            // (1,2,4) gives 1 + 4 + 16 = 21.
            v3[2] = 4;
            Assert.Equal(new Fixed(21), v3.sqrMagnitude);
            // Zeroing x and z through the xz pair leaves (0,2,0), whose length is 2.
            v3.xz = new Fixed2(0, 0);
            Assert.Equal(new Fixed(2), v3.magnitude);
            v3.Normalize();
            Near(1, v3.magnitude, 1e-9);
        }

        [Theory]
        [InlineData(30f, 45f, 60f, -120f, 10f, 200f)]
        [InlineData(-80f, 300f, 15f, 5f, -45f, 90f)]
        [InlineData(170f, -10f, -250f, 60f, 60f, 60f)]
        [InlineData(0f, 90f, 0f, 10f, 20f, 30f)]   // a plain quarter turn about up
        [InlineData(90f, 30f, 20f, 10f, 20f, 30f)] // pitched straight up: gimbal lock
        public void FixedQuatMatchesQuaternion(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            // Both sides are built from the same Euler angles and compared in both multiplication
            // orders, since quaternion products depend on order.
            Quaternion ra = Quaternion.Euler(x1, y1, z1), rb = Quaternion.Euler(x2, y2, z2);
            FixedQuat fa = FixedQuat.Euler(x1, y1, z1), fb = FixedQuat.Euler(x2, y2, z2);
            SameRotation(ra, fa);
            SameRotation(ra * rb, fa * fb);
            SameRotation(rb * ra, fb * fa);
            Vector3 v = new Vector3(0.3f, -0.8f, 0.5f);
            Vector3 rv = ra * v;
            Vector3 fv = fa * (Fixed3)v;
            Assert.True((rv - fv).magnitude < 1e-5f, rv + " vs " + fv);
            // Going from Euler angles to eulerAngles and back must give the same rotation, even in
            // the gimbal-lock case where the angles themselves can come out different.
            SameRotation(Quaternion.Euler(ra.eulerAngles), FixedQuat.Euler(fa.eulerAngles));
        }

        [Fact]
        public void SwingTwistSplitsOffTheTurnAboutTheAxis()
        {
            // Split about world up: the twist must be the 40° yaw alone, which leaves no y
            // component in the swing.
            FixedQuat.SwingTwistDecomposition(FixedQuat.Euler(30, 40, 0), Fixed3.up, out FixedQuat swing, out FixedQuat twist);
            SameRotation(Quaternion.Euler(0f, 40f, 0f), twist);
            Near(0, swing.y);
        }

        [Fact]
        public void LineAndRayMeetThePlaneWhateverTheDirectionLength()
        {
            // From (1,5,2), y reaches 0 after 2.5 lengths of (0,-2,1), at z = 2 + 2.5 = 4.5. The
            // direction's length is √5, so both functions must solve for the step rather than
            // assume a unit direction.
            Fixed3 from = new Fixed3(1, 5, 2), direction = new Fixed3(0, -2, 1);
            Assert.True(Fixed3.LinePlaneIntersection(from, direction, Fixed3.zero, Fixed3.up, out Fixed3 onLine));
            Assert.True(Fixed3.RayPlaneIntersection(from, direction, Fixed3.zero, Fixed3.up, out Fixed3 onRay));
            Assert.Equal(new Fixed3(1, 0, 4.5m), onLine);
            Assert.Equal(onLine, onRay);
        }

        // Setting the energy holds the spring at rest there; let go, it swings back toward zero.
        [Fact]
        public void SpringLetGoFromADisplacementMovesBackTowardZero()
        {
            var spring = new FixedSpring(FixedSpring.MASS_DEFAULT, FixedSpring.SPRINGINESS_DEFAULT, FixedSpring.DAMPING_DEFAULT);
            spring.energy = new Fixed2(1, 0);
            spring.kinematic = false;
            spring.Update();
            // After one update, x must move toward zero without reaching or crossing it, so it
            // stays strictly between 0 and 1.
            Assert.True(spring.energy.x > Fixed.Zero && spring.energy.x < Fixed.One, spring.energy.ToString());
        }

        /// <summary>
        /// Flips actual when its dot product with expected is negative, then checks each of x, y, z
        /// and w within 1e-5.
        /// </summary>
        static void SameRotation(Quaternion expected, FixedQuat actual)
        {
            float sign = Quaternion.Dot(expected, actual) < 0 ? -1f : 1f;
            Quaternion q = actual;
            Assert.True(Math.Abs(expected.x - sign * q.x) < 1e-5f && Math.Abs(expected.y - sign * q.y) < 1e-5f
                && Math.Abs(expected.z - sign * q.z) < 1e-5f && Math.Abs(expected.w - sign * q.w) < 1e-5f,
                expected + " vs " + actual);
        }

        [Fact]
        public void RandoomRepeatsForSameSeed()
        {
            // The same seed must repeat the sequence, and the neighbouring seed 78 must change it.
            Assert.Equal(Draw(new Randoom(77)), Draw(new Randoom(77)));
            Assert.NotEqual(Draw(new Randoom(77)), Draw(new Randoom(78)));
        }

        /// <summary>
        /// One draw from each Randoom method, all with the same tag, plus debugNext. They are
        /// gathered as doubles so that two generators can be compared as lists.
        /// </summary>
        static List<double> Draw(Randoom r) => new List<double>
        {
            r.Next("t"), r.Next(100, "t"), r.Next(-5, 5, "t"), r.NextUnit("t"), r.NextDouble("t"),
            r.NextFixed("t").RawValue, r.debugNext
        };
    }
}
