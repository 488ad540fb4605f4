/*
 * xUnit tests of the pinball engine. They cover swept collisions of a Ball against a static
 * triangle, a sphere and an animated mesh, checked through the ref outputs bestTime, bestNormal
 * and bestPoint. They also cover the SoundPlayer singleton's MCI channels, read through reflection
 * and queried with MCI status commands, and PerformanceCounter's pause and resume. Each collision
 * test starts bestTime at float.MaxValue, so any contact counts as nearer.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;
using SolriTo.PinballEngine;
using Xunit;

namespace SolriTo.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// MCI command interface of winmm.dll, used to ask a channel alias for its state, so the
        /// sound test runs only where winmm.dll exists.
        /// </summary>
        [DllImport("winmm.dll")]
        static extern int mciSendString(string command, StringBuilder answer, int size, IntPtr callback);

        /// <summary>
        /// Gives the MCI mode text of an alias, such as "playing" or "stopped"; the return code is
        /// ignored, so a closed alias reads as the empty string the sound test expects after
        /// FreeSound.
        /// </summary>
        static string Mode(string mciAlias)
        {
            StringBuilder mode = new StringBuilder(255);
            mciSendString("status " + mciAlias + " mode", mode, 255, IntPtr.Zero);
            return mode.ToString();
        }

        static Ball MakeBall(Vector position, Vector velocity, float radius)
        {
            Ball ball = new Ball();
            ball.Position = position;
            ball.Velocity = velocity;
            ball.Radius = radius;
            return ball;
        }

        [Fact]
        public void CollideWithStaticTriangleOnlyWhenMovingOntoIt()
        {
            Vector t1 = new Vector(0, 0, 0), t2 = new Vector(0, 0, 1), t3 = new Vector(1, 0, 0), up = new Vector(0, 1, 0);
            Ball ball = MakeBall(new Vector(0.2f, 2, 0.2f), new Vector(), 0.5f);
            float bestTime = float.MaxValue;
            Vector bestNormal = null, bestPoint = null;

            Assert.False(ball.CollideWithStaticTriangle(t1, t2, t3, up, new Vector(0, 2, 0), ref bestTime, ref bestNormal, ref bestPoint));
            // Moving down by 2, the ball's bottom starts 1.5 above the plane and touches it after
            // 1.5 of the 2, so the time is 0.75, a fraction of the movement; the contact point is
            // the centre's foot on the triangle.
            Assert.True(ball.CollideWithStaticTriangle(t1, t2, t3, up, new Vector(0, -2, 0), ref bestTime, ref bestNormal, ref bestPoint));
            Assert.Equal(0.75f, bestTime, 3);
            Assert.True(bestNormal == up);
            MathTests.AssertNear(new Vector(0.2f, 0, 0.2f), bestPoint);
        }

        [Fact]
        public void CollideWithSphereGivesTheTimeAndPointOfContact()
        {
            Ball ball = MakeBall(new Vector(0, 0, 0), new Vector(-100, 0, 0), 1);
            float bestTime = float.MaxValue;
            Vector bestNormal = null, bestPoint = null;

            Assert.False(ball.CollideWithSphere(new Vector(5, 0, 0), 1, 0.1f, ref bestTime, ref bestNormal, ref bestPoint));
            ball.Velocity = new Vector(100, 0, 0);
            // Moving 100 × 0.1 = 10 in the frame, the centres are 2 apart, the sum of the radii,
            // at x 3, so the time is 3 / 10 = 0.3. The normal points from the sphere back to the
            // ball, and the contact point lies on the sphere's surface at x 4.
            Assert.True(ball.CollideWithSphere(new Vector(5, 0, 0), 1, 0.1f, ref bestTime, ref bestNormal, ref bestPoint));
            Assert.Equal(0.3f, bestTime, 3);
            MathTests.AssertNear(new Vector(-1, 0, 0), bestNormal);
            MathTests.AssertNear(new Vector(4, 0, 0), bestPoint);
        }

        [Fact]
        public void CollideWithAnimatedMeshMeetsAMeshThatMovesDuringTheFrame()
        {
            Model model = ModelingTests.Read("model.txt");
            Ball ball = MakeBall(new Vector(0, 2, -0.3f), new Vector(0, -20, 0), 0.5f);
            float bestTime = float.MaxValue;
            Vector bestNormal = null, bestPoint = null;

            // the floor rises by 1 during the frame, while the ball falls by 2
            model.Position = new Vector(0, 1, 0);
            model.UpdateModelTransform();

            // The 1.5 gap between the ball's bottom and the floor at height 0 closes at 3 per
            // frame (2 of fall plus 1 of rise), so contact comes halfway through the frame.
            Assert.True(ball.CollideWithAnimatedMesh(model.FindMesh("Floor"), 0.1f, ref bestTime, ref bestNormal, ref bestPoint));
            Assert.Equal(0.5f, bestTime, 2);
            MathTests.AssertNear(new Vector(0, 1, 0), bestNormal);
        }

        [Fact]
        public void SoundPlayerOpensAChannelPerOverlappingPlayUpToFour()
        {
            SoundPlayer player = SoundPlayer.GetInstance();
            // m_aliases is private, so reflection reads it: it maps a sound name to an ArrayList
            // of MCI alias strings, one per channel.
            Hashtable aliases = (Hashtable)typeof(SoundPlayer).GetField("m_aliases", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);

            player.LoadSound(Path.Combine("Data", "beep.wav"), "beep");
            ArrayList channels = (ArrayList)aliases["beep"];
            Assert.Equal("stopped", Mode((string)channels[0]));

            // Five overlapping plays open channels only up to four; the fifth opens none.
            for (int i = 0; i < 5; i++)
                player.PlaySound("beep");
            Assert.Equal(4, channels.Count);
            foreach (string channel in channels)
                Assert.Equal("playing", Mode(channel));

            player.StopAllSounds();
            Assert.Equal("stopped", Mode((string)channels[3]));
            // After StopAllSounds, a play with true reuses channel 0 and leaves channel 1 idle, so
            // a stopped channel is taken before any other.
            player.PlaySound("beep", true);
            Assert.Equal("playing", Mode((string)channels[0]));
            Assert.Equal("stopped", Mode((string)channels[1]));

            player.PlaySound("beep");
            Thread.Sleep(400);
            // channels[1] must be stopped after 400 ms while channel 0 still plays, so the test
            // relies on beep.wav being shorter than that and on the play with true not having
            // ended.
            Assert.Equal("stopped", Mode((string)channels[1]));
            Assert.Equal("playing", Mode((string)channels[0]));

            // A second sound is loaded so that FreeSound is seen to remove only "beep" and
            // FreeAllSounds has one left to clear; this leaves the shared singleton empty.
            player.LoadSound(Path.Combine("Data", "beep.wav"), "again");
            player.FreeSound("beep");
            Assert.False(aliases.ContainsKey("beep"));
            Assert.Equal("", Mode((string)channels[0]));
            player.FreeAllSounds();
            Assert.Empty(aliases);
        }

        [Fact]
        public void PerformanceCounterCountsOnlyWhileResumed()
        {
            // A new counter is paused, and an Update while paused yields 0. TimeElapsed is in
            // seconds, as the bounds 0.015 to 1 around a 20 ms sleep show. After Pause, a later
            // Update leaves it at the value it had.
            PerformanceCounter counter = new PerformanceCounter();
            Assert.True(counter.Paused);
            Thread.Sleep(10);
            counter.Update();
            Assert.Equal(0, counter.TimeElapsed);

            counter.Resume();
            Thread.Sleep(20);
            counter.Update();
            Assert.InRange(counter.TimeElapsed, 0.015f, 1);

            counter.Pause();
            float elapsed = counter.TimeElapsed;
            Thread.Sleep(10);
            counter.Update();
            Assert.Equal(elapsed, counter.TimeElapsed);
        }
    }
}
