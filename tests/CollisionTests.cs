using System.Linq;
using JaldaFen;
using Xunit;

public class CollisionTests
{
	// A sphere whose centre is inside a cube finds the face it came in through by casting back along its velocity.
	[Fact]
	public void SphereInsideACubeIsPushedOutThroughTheFaceItEntered()
	{
		Fixed3 normal, at;
		// Moving along +x, it came in through the -x face.
		FixedPhysics.StaticSphereIntersectsStaticCube(Fixed3.zero, Fixed.Half, Fixed3.right, Fixed3.zero, FixedQuat.identity,
			Fixed3.one, out at, out normal);
		Assert.Equal(Fixed3.left, normal);
		Assert.Equal(new Fixed3(-1, 0, 0), at);
		// The same with the cube turned by 60 degrees: the velocity turns into the cube's space with the position, so it
		// came in through the cube's own back face, whose normal points (-sin 60, -cos 60).
		FixedPhysics.StaticSphereIntersectsStaticCube(Fixed3.zero, Fixed.Half, Fixed3.right, Fixed3.zero, FixedQuat.Euler(0, 60, 0),
			Fixed3.one, out at, out normal);
		Assert.InRange((float)normal.x, -0.87f, -0.86f);
		Assert.InRange((float)normal.z, -0.51f, -0.49f);
	}

	// A tank that in one step touches one tank and already overlaps another nearer one bounces off the nearer one.
	[Fact]
	public void MovingTankResolvesTheNearestOfTwoContacts()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Tank mover = play.Match.ActiveTank;
		Tank[] red = play.Match.enemyTanks.Where(t => t.gameObject.activeInHierarchy).OrderBy(t => t.id).ToArray();
		Tank far = red[0], near = red[1];
		Fixed r = mover.radius, step = new Fixed(1);
		Fixed3 from = new Fixed3(Fixed.Zero, Fixed.Zero, new Fixed(-4));
		mover.SetPosition(from, true);
		near.SetPosition(from + new Fixed3(Fixed.Zero, Fixed.Zero, r), true);
		far.SetPosition(from + new Fixed3(Fixed.Zero, Fixed.Zero, r * 2 + step * Fixed.Half), true);
		mover.SetPosition(from + new Fixed3(Fixed.Zero, Fixed.Zero, step));
		mover.SetDirection(new Fixed2(Fixed.Zero, new Fixed(5)));
		CollisionResolver.Resolve(play.Match.tanks, play.Match.random, 0);
		Assert.Contains(near, mover.interactions);
		Assert.DoesNotContain(far, mover.interactions);
	}
}
