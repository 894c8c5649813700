/*
 * A damped one-dimensional angular integrator. ApplyForce accumulates acceleration, and Update
 * folds it into a damped velocity and then into the angle, so forces must be applied before the
 * Update that should use them.
 */
using JaldaFen;

namespace JaldaFen {
	public class FixedSpin {
		public static readonly Fixed DAMPING_DEFAULT = (Fixed)(0.8m);
		public static readonly Fixed MASS_DEFAULT = new Fixed(20);

		/// <summary>
		/// The angle is stored in whole turns and exposed in degrees: setting 90 stores 0.25, and
		/// reading it returns 90 again. Setting it also zeroes velocity and acceleration, so it
		/// works as a hard reset rather than a nudge.
		/// </summary>
		public Fixed angle {
			get { return _angle * _TO_DEGREES; }
			set {
				_angle = value / _TO_DEGREES;
				_velocity = Fixed.Zero;
				_acceleration = Fixed.Zero;
			}
		}

		public Fixed mass {
			get { return _mass; }
			// Non-positive values are ignored, so ApplyForce never divides by zero; the previous
			// mass, initially 20, stays.
			set { if (Fixed.Zero < value) { _mass = value; } }
		}

		public Fixed damping {
			get { return _damping; }
			set { _damping = value; }
		}

		public FixedSpin(Fixed angle, Fixed mass, Fixed damping) {
			this.angle = angle;
			this.mass = mass;
			this.damping = damping;
		}

		/// <summary>
		/// The order matters. Acceleration feeds velocity, damping then scales it (0.8 keeps 80%
		/// per call), velocity moves the angle, and acceleration is cleared so each force counts
		/// for one Update only.
		/// </summary>
		public void Update() {
			_velocity += _acceleration;
			_velocity *= damping;
			_angle += _velocity;
			_acceleration = Fixed.Zero;
		}

		public void ApplyForce(Fixed force) {
			force *= Game.FixedTickScalarInv;
			force /= mass;
			_acceleration += force;
		}

		private static readonly Fixed _TO_DEGREES = new Fixed(360);

		private Fixed _angle = Fixed.Zero;
		private Fixed _velocity = Fixed.Zero;
		private Fixed _acceleration = Fixed.Zero;
		private Fixed _mass = MASS_DEFAULT;
		private Fixed _damping = DAMPING_DEFAULT;
	}
}
