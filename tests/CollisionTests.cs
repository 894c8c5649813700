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

	// A fast tank that in one step reaches a building and, further on, a tank bounces off the building it reaches first.
	[Fact]
	public void MovingTankResolvesTheNearestOfTwoContacts()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Tank mover = play.Match.ActiveTank;
		Tank far = play.Match.enemyTanks.First(t => t.gameObject.activeInHierarchy);
		Obstacle near = ObstacleManager.Obstacles.First(o => o.obstacleType == Obstacle.ObstacleType.Building && o.GetType() == typeof(Obstacle));
		Fixed3 from = new Fixed3(-7, 0, -7), ahead = new Fixed3(0, 0, 1);
		mover.SetPosition(from, true);
		near.SetPosition(from + ahead * (mover.radius + near.radius + (Fixed)0.3m));
		far.SetPosition(from + ahead * (mover.radius + far.radius + (Fixed)1.5m), true);
		// This step's move: two units along +z.
		mover.SetPosition(from + ahead * 2);
		mover.SetDirection(new Fixed2(Fixed.Zero, new Fixed(60)));
		CollisionResolver.Resolve(play.Match.tanks, play.Match.random, 0);
		Assert.Contains(near, mover.interactions);
		Assert.DoesNotContain(far, mover.interactions);
	}
}
