/*
 * A Unity asset holding a list of clips. Each read of the clip property picks one at random, and
 * the integer Random.Range excludes its upper bound, so every index can be chosen.
 */
using UnityEngine;

namespace JaldaFen 
{
	//-------------------------------------------------------------------------

	public class SFXGroup : ScriptableObject {

		//-------------------------------------------------------------------------

		public AudioClip[] Clips;

		//-------------------------------------------------------------------------

		public AudioClip clip { get { return (clipCount > 0) ? Clips[UnityEngine.Random.Range(0, Clips.Length)] : null; } } // we return a random clip from the list

		/// <summary>
		/// A null array counts as zero clips, so clip returns null instead of throwing.
		/// </summary>
		public int clipCount { get { return Clips == null ? 0 : Clips.Length; } }

		/// <summary>
		/// The index is not range-checked here.
		/// </summary>
		public AudioClip GetClip(int index) { return Clips[index]; }

		public void SetAudioClip(int index, AudioClip clip) { Clips[index] = clip; }
	}
}
