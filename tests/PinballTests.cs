/*
 * Drives the pinball engine through its game loop with one ball on a table read from test data
 * files. MakePinball builds the game and marks the mesh named Glass as not collidable; each test
 * then calls Initialize and Start before Run, which sleeps and calls Update once per frame while
 * tracking the ball's lowest height. One test follows the ball through the glass, onto the floor
 * and back from a wall, and the other adds a Bumper and counts the engine's calls to it.
 */
using System;
using System.Threading;
using SolriTo.Graphics.Math;
using SolriTo.PinballEngine;
using Xunit;

namespace SolriTo.Tests
{
    public class PinballTests
    {
        // A bumper of the test's own, as the game would write its items: a sphere the ball collides with.
        class Bumper : PinballItem
        {
            /// <summary>
            /// The counters record how often the engine calls each override, so the test can check
            /// that every frame has both updates and that a response follows a collision test.
            /// </summary>
            internal Vector m_center;
            internal float m_radius = 1;
            internal int m_preFrames, m_postFrames, m_tests, m_responses;

            public Bumper(Pinball pinball, string name, Vector center) : base(pinball, name)
            {
                m_center = center;
            }

            public override BoundingBox BoundingBox
            {
                // The cube that bounds the sphere, from the centre minus the radius to the centre
                // plus the radius on each axis.
                get { return new BoundingBox(m_center - m_radius, m_center + m_radius); }
            }

            public override void PreFrameUpdate(float timeElapsed) { m_preFrames++; }
            public override void PostFrameUpdate(float timeElapsed) { m_postFrames++; }

            public override bool TestCollision(Ball ball, float frameTime, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint)
            {
                m_tests++;
                // The ball's sphere test decides the hit and may lower bestTime and set the normal
                // and point through the ref parameters.
                return ball.CollideWithSphere(m_center, m_radius, frameTime, ref bestTime, ref bestNormal, ref bestPoint);
            }

            public override bool ApplyCollisionResponse(Ball ball, float bestTime, Vector bestNormal, Vector bestPoint)
            {
                // A response is only expected after the engine has tested this item for collision
                // at least once.
                Assert.True(m_tests > 0);
                m_responses++;
                return false;
            }
        }

        static Pinball MakePinball(Vector position, Vector velocity)
        {
            Pinball pinball = new Pinball();
            pinball.Model = ModelingTests.Read("table.txt");
            Ball ball = new Ball();
            ball.Model = ModelingTests.Read("model.txt");
            ball.Position = position;
            ball.Velocity = velocity;
            pinball.Balls.Add(ball);
            // The glass must not stop the ball, so it can fall from its start height to the floor.
            pinball.SetNonCollidableMeshes(new string[] { "Glass" });
            return pinball;
        }

        // Runs the game loop for a while; returns the lowest height the ball had
        static float Run(Pinball pinball, int frames, Predicate<Ball> until)
        {
            float lowest = float.MaxValue;
            // The stop condition is checked before every frame, so Run returns as soon as it
            // holds, even before the first update.
            for (int i = 0; i < frames && !until(pinball.Balls[0]); i++)
            {
                // Each update runs at least 5 ms after the one before, so real time passes between
                // frames.
                Thread.Sleep(5);
                pinball.Update();
                lowest = Math.Min(lowest, pinball.Balls[0].Position.Y);
            }
            return lowest;
        }

        [Fact]
        public void BallFallsThroughTheGlassBouncesOnTheFloorAndRebounds()
        {
            // The ball starts 8 units up and moves along +X at 40, toward the wall.
            Pinball pinball = MakePinball(new Vector(0, 8, 0), new Vector(40, 0, 0));
            Ball ball = pinball.Balls[0];
            pinball.Initialize();
            pinball.Start();

            // Stops as soon as the X velocity turns negative, that is on the frame the wall sends
            // the ball back.
            float lowest = Run(pinball, 1000, b => b.Velocity.X < 0);
            Assert.True(ball.Velocity.X < 0, "the ball rebounds from the wall");
            // The ball's centre may come no closer to x = 10 than its radius, with 0.1 tolerance.
            Assert.True(ball.Position.X < 10 - ball.Radius + 0.1f);
            Assert.True(lowest < 5, "the ball passes the glass");
            Assert.True(lowest > ball.Radius - 0.1f, "the ball stays above the floor, lowest " + lowest);

            // Two hundred more frames let the ball settle, after which its centre rests one radius
            // above y = 0, to one decimal place, and the model follows the ball.
            Run(pinball, 200, b => false);
            Assert.Equal(ball.Radius, ball.Position.Y, 1);
            MathTests.AssertNear(ball.Position, ball.Model.Position);

            pinball.Pause();
            // Taken before the paused frames, so the comparison shows that Update no longer moves
            // the ball.
            Vector paused = new Vector(ball.Position);
            Run(pinball, 10, b => false);
            Assert.True(paused == ball.Position);
        }

        [Fact]
        public void AnItemIsUpdatedEachFrameAndAnswersTheBallThatReachesIt()
        {
            Pinball pinball = MakePinball(new Vector(0, 1, 0), new Vector(40, 0, 0));
            // The bumper's near surface is at x = 4, in the ball's path at the same height of 1.
            Bumper bumper = new Bumper(pinball, "bumper", new Vector(5, 1, 0));
            pinball.Items.Add(bumper);
            Assert.Same(bumper, pinball["bumper"]);
            pinball.Initialize();
            pinball.Start();

            // The loop stops right after the first response, so exactly one is counted.
            Run(pinball, 1000, b => bumper.m_responses > 0);
            Assert.Equal(1, bumper.m_responses);
            Assert.InRange(pinball.Balls[0].Position.X, 2.7f, 3.01f); // its surface touches the bumper
            // Equal counts show that every frame calls both the pre- and post-frame update.
            Assert.True(bumper.m_preFrames > 0 && bumper.m_preFrames == bumper.m_postFrames);
        }
    }
}
