/*
 * A two-dimensional damped spring whose state is an offset, called energy, that is pulled back
 * toward zero. Update runs several sub-steps per call; each applies a restoring force proportional
 * to the offset, integrates acceleration into damped velocity, and integrates velocity into the
 * offset. Assigning energy pins the spring as kinematic until kinematic is cleared. External
 * forces from ApplyForce add to the acceleration, which Update clears.
 */
using JaldaFen;


namespace JaldaFen {
	public class FixedSpring {
		public static readonly Fixed DAMPING_DEFAULT = (Fixed)(0.8m);
		public static readonly Fixed MASS_DEFAULT = new Fixed(20);
		public static readonly Fixed SPRINGINESS_DEFAULT = new Fixed(6);

		public Fixed mass {
			get { return _mass; }
			// Values of one or less are ignored, leaving the previous mass (initially 20).
			set { if (Fixed.One < value) { _mass = value; } }
		}

		public Fixed damping {
			get { return _damping; }
			set { _damping = value; }
		}

		public Fixed springiness {
			get { return _springiness; }
			set { _springiness = value; }
		}

		public Fixed2 energy {
			get { return _energy; }
			// Setting the offset discards all motion and marks the spring kinematic, so Update
			// leaves it in place until kinematic is set back to false.
			set {
				_acceleration = Fixed2.zero;
				_velocity = Fixed2.zero;
				_energy = value;
				kinematic = true;
			}
		}

		public bool kinematic {
			get { return _kinematic; }
			set { _kinematic = value; }
		}

		public FixedSpring(Fixed mass, Fixed springiness, Fixed damping) {
			this.mass = mass;
			this.springiness = springiness;
			this.damping = damping;
		}

		public void Update() {
			if (!kinematic) {
				// Runs (int)Game.FixedTickScalar sub-steps; a value below one runs none. The
				// restoring force is -springiness times energy: energy (2,0) with springiness 6
				// gives force (-12,0), which adds -0.6 to the acceleration at mass 20.
				// Acceleration is not cleared between sub-steps, so each sub-step's force adds to
				// the earlier ones.
				for (int i = (int)Game.FixedTickScalar; 0 < i; --i) {
					Fixed2 springApply = _energy;
					Fixed energyMag = springApply.magnitude;
					springApply.Normalize();
					springApply *= -springiness * energyMag;
					ApplyForce(springApply);

					_velocity += _acceleration;
					_velocity *= damping;
					_energy += _velocity;
				}
			}

			// Acceleration is cleared even when the spring is kinematic, so forces applied while
			// it is pinned are dropped.
			_acceleration = Fixed2.zero;
		}

		public void ApplyForce(Fixed2 force) {
			_acceleration += force / mass;
		}

		/// <summary>
		/// Swaps the axes and negates one: (x, y) becomes (y, -x), so (1, 2) becomes (2, -1), a
		/// quarter turn of the vector.
		/// </summary>
		public static Fixed2 SpringEnergyToRotationalAxes(Fixed2 v) {
			return new Fixed2(v.y, -v.x);
		}

		private bool _kinematic = false;
		private Fixed2 _energy = Fixed2.zero;
		private Fixed2 _velocity = Fixed2.zero;
		private Fixed2 _acceleration = Fixed2.zero;
		private Fixed _mass = MASS_DEFAULT;
		private Fixed _damping = DAMPING_DEFAULT;
		private Fixed _springiness = SPRINGINESS_DEFAULT;
	}
}
