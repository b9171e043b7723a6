/*
 * Manages sounds that are kept as AudioController components on this object's children. It looks
 * them up by ClipName to play, stop or list them, and copies new ones onto the first child.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[ExecuteInEditMode]
public class SoundPlayer : MonoBehaviour
{
	public const string Tag = "SoundPlayer";

	public bool Exists(string clipname)
	{
		return this.gameObject.GetComponentsInChildren<AudioController>().Any(c => c.ClipName == clipname);
	}

	public void Play(string clipname)
	{
		var clip = GetClip(clipname);
		if (clip != null)
		{
			clip.Play();
		}

	}

	public void Stop(string clipname)
	{

		var clip = GetClip(clipname);
		if (clip != null)
		{
			clip.Stop();
		}

	}

	public List<string> GetClipNames()
	{
		return this.gameObject.GetComponentsInChildren<AudioController>().Select(c => c.ClipName).ToList();
	}

	public AudioController GetClip(string clipname)
	{
		// Returns the first match in hierarchy order, or null when no child has that name; Play
		// and Stop check for null before calling.
		return this.gameObject.GetComponentsInChildren<AudioController>().Where(c => c.ClipName == clipname).FirstOrDefault();
	}

	public void AddSound(AudioController sound)
	{
		// Assumes at least one child transform exists.
		var copy = this.gameObject.transform.GetChild(0).gameObject.AddComponent<AudioController>();
		copy.audioClip = sound.audioClip;
		copy.soundType = sound.soundType;
		copy.trigger = sound.trigger;
		copy.isLoop = sound.isLoop;
		copy.ClipName = sound.ClipName;
	}

	// Use this for initialization
	void Start()
	{
		this.gameObject.tag = Tag;
	}
}
