/*
 * Plays sound effects and music through two AudioSources created in Awake: one on this object for
 * music and one on a child named "Sfx" for one-shot effects. Clips asked for by path are loaded
 * from Resources once and cached in a dictionary that FreeMemory trims. A music change runs as a
 * single coroutine held in fade, which fades the current track out over the first half of the
 * given time and the new one in over the second half. The mute flags start from the settings
 * manager when it exists, and the Mute and UnMute methods keep them in step with the sources'
 * mute.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	private AudioSource musicSource;
	private AudioSource sfxSource;
	/// <summary>
	/// Cache keyed by Resources path; FreeMemory drops entries, and GetClip loads them again on the
	/// next request.
	/// </summary>
	private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	/// <summary>
	/// The flags also stop PlayClip and the positional players from starting anything while muted,
	/// beyond silencing the sources.
	/// </summary>
	private bool musicMuted;
	private bool sfxMuted;
	private float musicVolume = 1f;
	/// <summary>
	/// The running crossfade, or null when none runs. A new crossfade stops it first, so only one
	/// coroutine drives musicSource.volume at a time.
	/// </summary>
	private Coroutine fade;

	private void Awake()
	{
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.playOnAwake = false;
		GameObject sfx = new GameObject("Sfx");
		sfx.transform.parent = transform;
		sfxSource = sfx.AddComponent<AudioSource>();
		sfxSource.playOnAwake = false;
		SettingsManager settings = InstanceManager.SettingsManager;
		if (settings != null)
		{
			musicMuted = !settings.IsMusicEnabled();
			sfxMuted = !settings.IsSoundEnabled();
		}
		musicSource.mute = musicMuted;
		sfxSource.mute = sfxMuted;
	}

	private AudioClip GetClip(string _path)
	{
		AudioClip clip;
		if (string.IsNullOrEmpty(_path))
		{
			return null;
		}
		// A cached entry that compares equal to null, such as a destroyed Unity object, is loaded
		// again instead of being returned.
		if (!clips.TryGetValue(_path, out clip) || clip == null)
		{
			clip = Resources.Load<AudioClip>(_path);
			if (clip == null)
			{
				Debug.LogWarning("AudioManager: clip not found " + _path);
				return null;
			}
			clips[_path] = clip;
		}
		return clip;
	}

	// Sound effects

	public void PlayClip(string _path, float _volume = 1f)
	{
		PlayClip(GetClip(_path), _volume);
	}

	public void PlayClip(AudioClip _clip, float _volume = 1f)
	{
		if (_clip != null && !sfxMuted)
		{
			sfxSource.PlayOneShot(_clip, _volume);
		}
	}

	public void PlayClipAtPoint(AudioClip _clip, Vector3 _position, float _volume)
	{
		if (_clip != null && !sfxMuted)
		{
			GameObject go = new GameObject("Sfx " + _clip.name);
			go.transform.position = _position;
			PlayOn(go, _clip, _volume);
		}
	}

	public void PlayClipAndFollow(AudioClip _clip, Transform _target, float _volume)
	{
		if (_clip != null && !sfxMuted && _target != null)
		{
			GameObject go = new GameObject("Sfx " + _clip.name);
			go.transform.parent = _target;
			go.transform.localPosition = Vector3.zero;
			PlayOn(go, _clip, _volume);
		}
	}

	private void PlayOn(GameObject _go, AudioClip _clip, float _volume)
	{
		AudioSource source = _go.AddComponent<AudioSource>();
		source.clip = _clip;
		source.volume = _volume;
		source.Play();
		// The temporary object is destroyed once the clip has finished; the 0.1 second floor keeps
		// a zero-length clip's object from being destroyed at once.
		Destroy(_go, Mathf.Max(_clip.length, 0.1f));
	}

	public void MuteSfx()
	{
		sfxMuted = true;
		sfxSource.mute = true;
	}

	public void UnMuteSfx()
	{
		sfxMuted = false;
		sfxSource.mute = false;
	}

	// Music

	public void MusicCrossFade(string _path, float _time, bool _loop = true, bool _restartIfSame = true, float[] _startTimes = null)
	{
		AudioClip clip = GetClip(_path);
		if (clip != null)
		{
			MusicCrossFade(clip, _time, _loop, _restartIfSame, _startTimes);
		}
	}

	public void MusicCrossFade(AudioClip _clip, float _time, bool _loop = true, bool _restartIfSame = true, float[] _startTimes = null)
	{
		// With _restartIfSame false, asking for the clip that is already playing changes nothing;
		// otherwise the track restarts through a new fade.
		if (_clip == null || (!_restartIfSame && musicSource.clip == _clip && musicSource.isPlaying))
		{
			return;
		}
		if (fade != null)
		{
			StopCoroutine(fade);
		}
		// Picks one start offset at random: {0, 30, 60} gives 0, 30 or 60 seconds. No array, or an
		// empty one, starts at 0.
		float start = _startTimes != null && _startTimes.Length > 0 ? _startTimes[Random.Range(0, _startTimes.Length)] : 0f;
		fade = StartCoroutine(CrossFade(_clip, _time, _loop, start));
	}

	private IEnumerator CrossFade(AudioClip _clip, float _time, bool _loop, float _start)
	{
		// Example: _time 2 gives a 1 second fade-out, then a 1 second fade-in. With _time 0 both
		// loops are skipped and the clip starts at full volume. The fade-out is skipped when
		// nothing is playing.
		float half = _time * 0.5f;
		if (musicSource.isPlaying)
		{
			for (float t = 0f; t < half; t += Time.deltaTime)
			{
				musicSource.volume = musicVolume * (1f - t / half);
				yield return null;
			}
		}
		musicSource.clip = _clip;
		musicSource.loop = _loop;
		musicSource.volume = 0f;
		musicSource.Play();
		// The offset is applied after Play, so the new clip starts from the chosen point.
		musicSource.time = _start;
		for (float t = 0f; t < half; t += Time.deltaTime)
		{
			musicSource.volume = musicVolume * (t / half);
			yield return null;
		}
		musicSource.volume = musicVolume;
		fade = null;
	}

	public void MuteMusic()
	{
		musicMuted = true;
		musicSource.mute = true;
	}

	public void UnMuteMusic()
	{
		musicMuted = false;
		musicSource.mute = false;
	}

	// Drops the cached clips that are not playing.
	public void FreeMemory()
	{
		foreach (string key in new List<string>(clips.Keys))
		{
			// Only the clip assigned to the music source stays cached; clips used for effects are
			// removed even while they play.
			if (clips[key] != musicSource.clip)
			{
				clips.Remove(key);
			}
		}
	}
}
