/*
 * Measures wall-clock seconds between successive Update calls using the Windows high-resolution
 * counter from kernel32. It starts paused, and Update changes nothing while paused. Resume
 * re-reads the counter, so the first elapsed value after resuming counts only from the moment of
 * Resume.
 */
using System.Runtime.InteropServices;

namespace SolriTo.PinballEngine
{
	public class PerformanceCounter
	{
		[DllImport( "kernel32.dll" )]
		private static extern int QueryPerformanceCounter( out long counter );
		[DllImport( "kernel32.dll")]
		private static extern int QueryPerformanceFrequency( out long freq );

		private long m_frequency = -1;
		private long m_thisTime = -1;
		private long m_prevTime = -1;
		private float m_elapsed = 0.0f;
		private bool m_pause = true;

		public PerformanceCounter()
		{
			this.Initialize();
		}

		public bool Paused
		{
			get{ return this.m_pause; }
		}

		public float TimeElapsed
		{
			get{ return this.m_elapsed; }
		}

		private void Initialize()
		{
			QueryPerformanceFrequency( out this.m_frequency );
			QueryPerformanceCounter( out this.m_thisTime );
			this.m_prevTime = this.m_thisTime;
		}

		public void Pause()
		{
			this.m_pause = true;
		}

		public void Resume()
		{
			this.m_pause = false;
			this.Initialize();
		}

		public void Update()
		{
			if( !this.m_pause )
			{
				this.m_prevTime = this.m_thisTime;
				QueryPerformanceCounter( out this.m_thisTime );
				// Counter ticks divided by ticks per second give seconds; while paused,
				// TimeElapsed keeps its last value.
				this.m_elapsed = (float)((double)(this.m_thisTime-this.m_prevTime)/this.m_frequency);
			}
		}

	}
}
