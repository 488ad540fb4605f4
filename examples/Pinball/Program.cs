// One short example that joins the SolriTo libraries the way the game would: a window drawn by
// OpenGlRenderDevice, a table and a ball read from MilkShape 3D ASCII files, and the pinball engine
// with one bumper of its own, until the window closes.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.Rendering;
using SolriTo.Graphics.Rendering.OpenGl;
using SolriTo.PinballEngine;

namespace SolriTo.Examples
{
	// A bumper: a sphere that kicks the ball away and plays a sound
	public class Bumper : PinballItem
	{
		const float KICK = 60.0f;

		private Vector m_center;
		private float m_radius;
		private Model m_model;

		public Bumper( Pinball pinball, string name, Vector center, float radius, Model model ) : base( pinball, name )
		{
			this.m_center = center;
			this.m_radius = radius;
			this.m_model = model;
			this.m_model.Position = center;
			this.m_model.Scale = new Vector( radius, radius, radius );
			this.m_model.UpdateModelTransform();
			this.m_model.UpdateTransformedVertices();
		}

		public override Model Model
		{
			get{ return this.m_model; }
		}

		public override BoundingBox BoundingBox
		{
			get{ return new BoundingBox( this.m_center-this.m_radius, this.m_center+this.m_radius ); }
		}

		public override void PreFrameUpdate( float timeElapsed )
		{
		}

		public override void PostFrameUpdate( float timeElapsed )
		{
		}

		public override bool TestCollision( Ball ball, float frameTime, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint )
		{
			return ball.CollideWithSphere( this.m_center, this.m_radius, frameTime, ref bestTime, ref bestNormal, ref bestPoint );
		}

		public override bool ApplyCollisionResponse( Ball ball, float bestTime, Vector bestNormal, Vector bestPoint )
		{
			ball.Velocity -= 2*(ball.Velocity^bestNormal)*bestNormal - KICK*bestNormal;
			SoundPlayer.GetInstance().PlaySound( this.m_name );
			return true;
		}
	}

	public class Program
	{
		const int WIDTH = 640;
		const int HEIGHT = 480;

		[STAThread]
		static void Main()
		{
			string data = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" );
			Ms3dAsciiReader reader = Ms3dAsciiReader.GetInstance();

			Form form = new Form();
			form.Text = "SolriTo";
			form.FormBorderStyle = FormBorderStyle.None;
			form.ClientSize = new Size( WIDTH, HEIGHT );
			form.Show();

			OpenGlRenderDevice device = new OpenGlRenderDevice();
			device.TexturePath = data;
			device.Initialize( form, WIDTH, HEIGHT, 32, false );

			Pinball pinball = new Pinball();
			pinball.Model = reader.ReadFile( Path.Combine( data, "table.txt" ) );
			Ball ball = new Ball();
			ball.Model = reader.ReadFile( Path.Combine( data, "ball.txt" ) );
			ball.Radius = 1.0f;
			ball.Position = new Vector( 0.5f, 2.25f, -12.0f );
			pinball.Balls.Add( ball );
			Bumper bumper = new Bumper( pinball, "bumper", new Vector( 0.0f, 1.0f, 0.0f ), 1.5f, reader.ReadFile( Path.Combine( data, "ball.txt" ) ) );
			pinball.Items.Add( bumper );
			pinball.SetNonCollidableMeshes( new string[] { "Glass" } );
			SoundPlayer.GetInstance().LoadSound( Path.Combine( data, "bumper.wav" ), bumper.Name );
			pinball.Initialize();

			// the glass is drawn last, over what lies below it
			ArrayList meshes = new ArrayList();
			foreach( Model model in new Model[] { ball.Model, bumper.Model, pinball.Model } )
				foreach( Mesh mesh in model.Meshes )
					meshes.Add( device.CompileMesh( mesh ) );

			for( int frame = 0; form.Created; ++frame )
			{
				// the first two frames are slow while Mesa compiles what they draw with: start the clock after them
				if( frame == 2 )
					pinball.Start();
				Application.DoEvents();
				pinball.Update();

				device.Clear( Color.Black );
				device.SetPerspectiveProjection( 45.0f, 1.0f, 200.0f );
				device.SetView( 0.0f, 40.0f, 38.0f, 0.0f, 0.0f, 2.0f, 0.0f, 1.0f, 0.0f );
				device.SetLight( 0, new Vector( 0.0f, 60.0f, 30.0f ), new float[] { 0.3f, 0.3f, 0.3f, 1.0f }, new float[] { 0.9f, 0.9f, 0.9f, 1.0f }, new float[] { 0.5f, 0.5f, 0.5f, 1.0f } );
				foreach( ICompiledMesh mesh in meshes )
					mesh.Draw();

				device.SetOrthogonalProjection();
				device.DrawText( "Ball " + ball.Position, "Arial", Color.White, 14, 10, 20 );
				device.SwapBuffers();
			}

			foreach( ICompiledMesh mesh in meshes )
				device.FreeCompiledMesh( mesh );
			SoundPlayer.GetInstance().FreeAllSounds();
			device.Uninitialize();
		}
	}
}
