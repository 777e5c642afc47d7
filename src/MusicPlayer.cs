/*
 * Plays background or battle music on one AudioSource with fades. ChangeMusic stores the type and
 * restarts OnChange, which fades out, loads a clip through SetMusicType and fades back in. Update
 * restarts OnChange whenever a clip has ended.
 */
using UnityEngine;
using System.Collections;

public class MusicPlayer : MonoBehaviour
{

		public AudioSource source = null;
		private MusicType curType = MusicType.None;
	
		void Update()
	  {
				if (Access.music) 
				{ 
						if (!source.isPlaying && curType != MusicType.None)
						{
								StopCoroutine ("OnChange");
								StartCoroutine ("OnChange");
						}					
				}
  }
	
		void SetMusicType ()
		{
				switch (curType) 
				{
				    case MusicType.Background:
						// Integer Random.Range excludes its upper bound, so this is always 0,
						// while the battle case picks 0 or 1. Volume starts at 0 so that OnChange
						// can fade the clip in.
						int r = Random.Range (0, 1);
						r = Mathf.Min (r, 0);
						r = Mathf.Max (r, 0);
						AudioClip music = Resources.Load ("Sound/bg_music_" + r, typeof(AudioClip)) as AudioClip;
						source.clip = music;
						source.volume = 0;
						break;
				    case MusicType.Battle:
						r = Random.Range (0, 2);
						r = Mathf.Min (r, 1);
						r = Mathf.Max (r, 0);
						music = Resources.Load ("Sound/fight_bg_music_" + r, typeof(AudioClip)) as AudioClip;
						source.clip = music;
						source.volume = 0;
						break;
				    default:
						curType = MusicType.None;
						break;
				}
		}
	
		public void ChangeMusic(MusicType type)
		{
				if (curType == type) {
						return;
				}
	
				curType = type;
	
				// The type is kept even while music is off, so turning HasMusic back on lets
				// Update start the stored type.
				if (!HasMusic) {
						return;
				}
	
				if (type == MusicType.None) {
						source.Pause ();
						return;
				}
	
				StopCoroutine("OnChange");
				StartCoroutine("OnChange");
		}
	
		IEnumerator OnChange()
	{
		// Steps of 1/30 every 0.1 s mean a full fade out or fade in takes about 3 s.
		float dv = 1f / 30;
	
		while (source.isPlaying && source.volume > dv)
		{
			source.volume -= dv;
			yield return new WaitForSeconds(0.1f);
		}
	
		SetMusicType ();
		
		source.Play();
	
		while (Access.music && source.volume < 1f)
		{
			source.volume += dv;
			yield return new WaitForSeconds(0.1f);
		}
		
			source.volume = 1f;
}
		
	 public bool HasMusic
	 {
				get 
				{
						return Access.music;
				}
				set 
				{
						if (Access.music != value)
						{
								PlayerPrefs.SetInt ("Music", System.Convert.ToInt32 (value));
						}
						
						// Turning music off stops the source and disables both it and this
						// component, which also halts Update.
						Access.music = value;
						
						if (!Access.music)
						{
						source.Stop ();
						}
				
						source.enabled = Access.music;
						this.enabled = Access.music;
				}
		}		
	

}
