/*
 * Plays sound files through the Windows MCI command-string interface, keeping up to four open MCI
 * instances per caller-given name so one sound can overlap itself. LoadSound opens an instance and
 * records its file path. PlaySound reuses the first stopped instance, opens another from the
 * stored path while fewer than four exist, or else restarts the first. One shared instance holds
 * both tables and a counter that keeps MCI aliases unique.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;

namespace SolriTo.PinballEngine
{
	public class SoundPlayer
	{
		[DllImport("winmm.dll", EntryPoint = "mciSendString") ]
		private static extern int mciSendString(string cmd, StringBuilder ret, int size, IntPtr callback);
		private Hashtable  m_files   = new Hashtable();
		private Hashtable m_aliases = new Hashtable();
		
		private const int MAX_CHANNELS = 4 ;
		private const String ALIAS_PREFIX = "Sound" ;
 		/// <summary>
 		/// Only ever increments, so generated aliases such as Sound0 and Sound1 are not reused even
 		/// after their sounds are freed.
 		/// </summary>
 		private int m_sequence = 0 ;
		private static SoundPlayer  m_instance ;
		private SoundPlayer()
		{
			
		}
		
		public static SoundPlayer GetInstance( )
		{
			if ( m_instance == null )
				m_instance = new SoundPlayer( ) ;
			return m_instance ;
		}
		
		private void PlayAlias( string mciAlias, bool repeat)
		{
			String repeatString = repeat?"repeat":"" ;
			mciSendString(String.Format("play {0} from 0 {1}",mciAlias,repeatString),null,0,IntPtr.Zero );
		}
		
		private String InternalLoadSound( string filename, string alias )
		{
			// Any extension other than .mp3, compared case-insensitively, is opened as waveaudio.
			String fileType = Path.GetExtension(filename).ToUpper()==".MP3" ? "mpegvideo" : "waveaudio";
			String mciAlias = ALIAS_PREFIX + (m_sequence++) ;
			
			mciSendString(String.Format("open \"{0}\" type {1} alias {2}",filename,fileType,mciAlias),null,0,IntPtr.Zero);
			
			ArrayList list = m_aliases[alias] as ArrayList ;
			if ( list == null )
				m_aliases[alias] = list = new ArrayList() ;
			list.Add( mciAlias ) ;
			// Overwritten on each load, so extra channels opened later use the most recently
			// loaded path for this name.
			m_files[alias] = filename ;
			return mciAlias ;
		}
		
 		public void LoadSound( string filename, string alias )
		{
			InternalLoadSound( filename, alias ) ;
		}
		
		public void PlaySound( string alias, bool repeat )
		{
			ArrayList list = m_aliases[alias] as ArrayList ;
			StringBuilder status = new StringBuilder( 255 ) ;
			
			foreach( String mciAlias in list )
			{
				mciSendString(String.Format("status {0} mode",mciAlias),status,255,IntPtr.Zero);
				// Only an exact "stopped" mode counts as free; a playing instance is skipped.
				if ( status.ToString( ) == "stopped" )
				{
					PlayAlias( mciAlias, repeat ) ;
					return ;
				}
			}
			// With three instances all playing, a fourth is opened; with four playing, the first
			// is restarted from the beginning.
			if ( list.Count < MAX_CHANNELS )
				PlayAlias( InternalLoadSound(m_files[alias] as String,alias),repeat ) ;
			else
				PlayAlias( list[0].ToString( ), repeat ) ;
		}

		public void PlaySound( string alias )
		{
			PlaySound( alias, false ) ;
		}
		
		public void FreeSound( String alias )
		{
			ArrayList list = m_aliases[alias] as ArrayList ;
			foreach( String mciAlias in list )
			{
				mciSendString(String.Format("close {0}",mciAlias),null,0,IntPtr.Zero);
			}
			m_files.Remove( alias ) ;
			m_aliases.Remove( alias ) ;
		}
		
		public void FreeAllSounds( )
		{
			// Keys are copied first because FreeSound removes entries, which would break
			// enumeration of the live collection.
			ArrayList copy = new ArrayList( m_aliases.Keys ) ;
			
			foreach( String key in copy )
				FreeSound( key ) ;
		}
		
		public void StopAllSounds( )
		{
			ArrayList copy = new ArrayList( m_aliases.Values ) ;
			
			foreach( ArrayList list in copy )
				foreach( String mciAlias in list )
					mciSendString(String.Format("stop {0}",mciAlias),null,0,IntPtr.Zero);
		}
	}
}
