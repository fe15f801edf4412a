/*
 * Keeps player options in memory and mirrors each one to PlayerPrefs. The constructor picks one of
 * two paths. If the stored ConfigVersion is missing or is not 3, it writes defaults through the
 * setters. Otherwise it reads the raw values straight into the fields. Every setter updates its
 * field, writes its key and saves. Some setters add side effects: SoundVolume sets the MasterAudio
 * level, TutorialMode calls its callback, and PlayerName updates the network name when online.
 * Loading skips all of these side effects.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using BeardedManStudios.Network;

	namespace jalbevik.creatures
	{
		public class Settings
		{
			private int configVersion = 3;
			private bool firstPersonModeActive;
			private float lookSensitivity;
			private bool lookInverted;
			private bool autoPickup;
			private bool tutorialMode;
			private float soundVolume;
			private bool showCrosshair;
			private bool showHUD;
			private string playerName;

			public Settings()
			{
				// Changing configVersion resets every stored setting to its default on the next
				// construction.
				if (!PlayerPrefs.HasKey("ConfigVersion") || configVersion != PlayerPrefs.GetInt("ConfigVersion"))
				{
					InitialSettings();
				}
				else
				{
					LoadSettings();
				}
			}

			public bool FirstPersonModeActive
			{
				get
				{
					return firstPersonModeActive;
				}
				set
				{
					firstPersonModeActive = value;
					// Booleans are stored as ints, 1 or 0.
					PlayerPrefs.SetInt("FirstPersonModeActive", System.Convert.ToInt32(firstPersonModeActive));
					PlayerPrefs.Save();
				}
			}
			public float LookSensitivity
			{
				get
				{
					return lookSensitivity;
				}
				set
				{
					lookSensitivity = value;
					PlayerPrefs.SetFloat("LookSensitivity" ,lookSensitivity);
					PlayerPrefs.Save();
				}
			}
			public bool LookInverted
			{
				get
				{
					return lookInverted;
				}
				set
				{
					lookInverted = value;
					PlayerPrefs.SetInt("LookInverted", System.Convert.ToInt32(lookInverted));
					PlayerPrefs.Save();
				}
			}
			public bool AutoPickup
			{
				get
				{
					return autoPickup;
				}
				set
				{
					autoPickup = value;
					PlayerPrefs.SetInt("AutoPickup", System.Convert.ToInt32(autoPickup));
					PlayerPrefs.Save();
				}
			}

			public bool TutorialMode
			{
				get
				{
					return tutorialMode;
				}
				set
				{
					tutorialMode = value;
					PlayerPrefs.SetInt("TutorialMode", System.Convert.ToInt32(tutorialMode));
					PlayerPrefs.Save();

					// During construction this callback is still null, so applying defaults never
					// triggers it.
					if (OnTutorialModeUpdated != null)
					{
						OnTutorialModeUpdated(tutorialMode);
					}
				}
			}
			
			public float SoundVolume
			{
				get
				{
					return soundVolume;
				}
				set
				{
					soundVolume = value;
					PlayerPrefs.SetFloat("SoundVolume", soundVolume);
					PlayerPrefs.Save();

					// Volume reaches MasterAudio only through this setter; LoadSettings sets just
					// the field.
					MasterAudio.MasterVolumeLevel = soundVolume;
				}
			}

			public bool ShowCrosshair
			{
				get
				{
					return showCrosshair;
				}
				set
				{
					showCrosshair = value;
					PlayerPrefs.SetInt("ShowCrosshair", System.Convert.ToInt32(showCrosshair));
					PlayerPrefs.Save();
				}
			}
			public bool ShowHUD
			{
				get
				{
					return showHUD;
				}
				set
				{
					showHUD = value;
					PlayerPrefs.SetInt("ShowHUD", System.Convert.ToInt32(showHUD));
					PlayerPrefs.Save();
				}
			}
			public String PlayerName
			{
				get
				{
					return playerName;
				}
				set
				{
					playerName = value;
					PlayerPrefs.SetString("PlayerName", playerName);
					PlayerPrefs.Save();

                // Offline, the name is only stored locally. Online, it is also pushed to the
                // network manager and the local player.
                if (NetworkingManager.IsOnline)
                {
                    NetworkingManager.Instance.SetName(playerName);
                    App.LocalPlayer.ChangeName();
                }
            }
			}



			/// <summary>
			/// Called with the new value each time TutorialMode is set, but only once something has
			/// assigned it.
			/// </summary>
			public Action<bool> OnTutorialModeUpdated;

			public void InitialSettings()
			{
				FirstPersonModeActive = true;
				LookSensitivity = 5.0f;
				LookInverted = false;
				AutoPickup = true;
				TutorialMode = true;
				SoundVolume = 1.0f;
				ShowCrosshair = true;
				ShowHUD = true;
				PlayerName = "Player";
				
				// Written after the defaults, so later constructions take the load path.
				PlayerPrefs.SetInt("ConfigVersion", configVersion);
			}

			void LoadSettings()
			{
				// Assigns fields directly, bypassing the setters, so nothing is saved and no
				// callback, audio or network update runs. A missing key reads as 0 or an empty
				// string.
				lookSensitivity = PlayerPrefs.GetFloat("LookSensitivity");
				lookInverted = System.Convert.ToBoolean(PlayerPrefs.GetInt("LookInverted"));
				autoPickup = System.Convert.ToBoolean(PlayerPrefs.GetInt("AutoPickup"));
				firstPersonModeActive = System.Convert.ToBoolean(PlayerPrefs.GetInt("FirstPersonModeActive"));
				tutorialMode = System.Convert.ToBoolean(PlayerPrefs.GetInt("TutorialMode"));
				soundVolume = PlayerPrefs.GetFloat("SoundVolume");
				showCrosshair = System.Convert.ToBoolean(PlayerPrefs.GetInt("ShowCrosshair"));
				showHUD = System.Convert.ToBoolean(PlayerPrefs.GetInt("ShowHUD"));
				playerName = PlayerPrefs.GetString("PlayerName");
			}
		}

	}
