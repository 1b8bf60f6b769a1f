/*
 * Asset that holds a group tag and a list of audio ids, each with one or more clips. Installing it
 * creates an AudioBankHolder on a new GameObject, which registers these clips with the
 * AudioController for as long as that holder exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Audio
{
	[CreateAssetMenu(fileName = "AudioBank", menuName = "Streetwise/Audio/Create Audio Bank Config")]
	public class AudioBankConfig : ScriptableObjectInstaller
	{
		/// <summary>
		/// AudioController turns each clip of an entry into its own AudioSource and picks among
		/// them at random when the id is played.
		/// </summary>
		[Serializable]
		public class AudioEntry
		{
			[SerializeField]
			public AudioIds id;

			[SerializeField]
			public AudioClip[] clips;

			public AudioIds Id => id;

			public AudioClip[] Clips => clips;
		}

		public enum AudioGroup
		{
			BackgroundMusic,
			Sfx
		}

		[SerializeField]
		protected AudioGroup group;

		[SerializeField]
		protected List<AudioEntry> audioEntries;

		public List<AudioEntry> AudioEntries => audioEntries;

		public AudioGroup Group => group;

		public override void InstallBindings()
		{
			// NonLazy builds the holder as soon as bindings finish, and WithArguments(this)
			// supplies this asset to the holder's injected config field.
			Container.Bind<AudioBankHolder>().FromNewComponentOnNewGameObject().AsCached().WithArguments(this).NonLazy();
		}
	}
}
