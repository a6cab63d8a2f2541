/*
 * Runs a three-panel pause menu from keyboard or gamepad: bindex 0 is the button bound to Menu, 1
 * is the level list with its Load button, and 2 is a ten-row settings list. Each frame UpdateMenu
 * reads Runput and moves index, bindex and sindex. It then runs the chosen action and rewrites
 * every settings row, the message texts, and the button and panel highlights from that state.
 * CreateMenu must run first, because it builds the sitems rows that UpdateMenu writes by position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;


public class DesktopLevelSelect : BasicLevelSelect
{
	
		/// <summary>
		/// Holds the selected settings row, clamped to 0..scount-1 each frame.
		/// </summary>
		private int sindex;
		private List<SettingsItem> sitems;
		
		private int frame;
		
		/// <summary>
		/// Counts presses on the unlock-everything or clear-save row. Any navigation resets it to
		/// 0, and the action runs only when it reaches exactly 3.
		/// </summary>
		private int confirm;
	
		private int bindex = 1;
		
		/// <summary>
		/// Sets the number of settings rows. UpdateMenu fills rows 0 to 9 in the same order the
		/// SELECT switch handles them.
		/// </summary>
		private int scount = 10;
		
		public override void Init ()
		{
				buttons [0].onClick.AddListener (Menu);
				buttons [1].onClick.AddListener (Load);
				TextHeight = 20;
				Padding = 10;
		}
	
		protected override void LayoutMenu ()
		{
				// Copies the level list's padding onto the settings layout so the two lists line
				// up.
				VerticalLayoutGroup layout = prototype.transform.parent.GetComponent<VerticalLayoutGroup> ();
				slayout.padding = layout.padding;
				
		}
	
		protected override void CreateMenu ()
		{
				
				// Makes the button labels invisible at first; UpdateMenu recolours them every
				// frame.
				foreach (var b in buttons.Select((b) => b.GetComponentInChildren<Text> ())) {
						b.color = Color.clear;
				}
				
				confirm = 0;
				
				// Clones the first row until the layout holds scount rows, and clones nothing if
				// it already has that many. Only the clones made while i is below 5, plus the
				// first row below, lose their Localize component and take fontoverride.
				for (int i = slayout.transform.childCount; i < scount; i++) {
						var item = GameObject.Instantiate (slayout.transform.Cast<Transform> ().First ());
						if (i < 5) {
								
								//Destroy the I2 components
								SettingsItem sitem = item.GetComponent<SettingsItem> ();
								Destroy (sitem.Setting.GetComponent<I2.Loc.Localize> ());
								sitem.Setting.font = fontoverride;
						}
						item.transform.SetParent (slayout.transform, false);
				}
				
				var old = slayout.transform.Cast<Transform> ().First ().GetComponent<SettingsItem> ();
				Destroy (old.Setting.GetComponent<I2.Loc.Localize> ());
				old.Setting.font = fontoverride;
				// Builds sitems in child order, which fixes which index holds which setting.
				sitems = slayout.transform.Cast<Transform> ().Select ((t) => t.GetComponent<SettingsItem> ()).ToList ();
				
				bindex = 1;
		}
	
		public void SnapSettings ()
		{
				// Maps sindex 0..9 onto scroll positions 1..0; for example, sindex 3 gives 1 - 3/9
				// ≈ 0.67.
				settings.verticalNormalizedPosition = 1f - (float)sindex / (scount - 1);
		}
	
		protected override void UpdateMenu ()
		{	
				bool nightmare = MenuCam.Mode == GameMode.Nightmare;
				
				frame++;
	
				// Builds the prompt text from the confirm button name for the current device:
				// PlayStation, other gamepad, or keyboard.
				ExitText.text = string.Format (I2.Loc.ScriptLocalization.PauseMenu.ReturnToMenu, Highlight ((Player.gamepad ? (Runput.isPlayStation ? Lookup ("cross") : Lookup ("a")) : Lookup ("enter", true))));
		

		
		
				if (bindex == 1) {
						// In Trial mode the level cursor stays put unless everything is unlocked.
						if (MenuCam.Mode != GameMode.Trial || MenuCam.UnlockEverything) {
								if (Runput.UP) {
										confirm = 0;
										if (index > 0)
												navSound.Play ();
										// The index may step past either end here; the clamp below
										// pulls it back. The sound plays only when a real move is
										// possible.
										index--;
								}
			
								if (Runput.DOWN) {
										confirm = 0;
					
										if (index < num - 1)
												navSound.Play ();
										index++;
								}
						}
						
		
				}
		
		
				index = Mathf.Clamp (index, 0, num - 1);
		
				// While any binding is waiting for a key, all menu input is skipped so the press
				// goes to the binding.
				if (!Runput.Bindings.Jump.IsListeningForBinding && !Runput.Bindings.Gun.IsListeningForBinding && !Runput.Bindings.Restart.IsListeningForBinding) {
						if (Runput.PAUSE && rebuild < 1) {
								player.Pause ();
						} else if (Runput.BACK && rebuild < 1) {
								// Back from the menu button or the settings panel returns to the
								// level list. Only Back on the list itself calls player.Pause.
								if (bindex != 1) {
										bindex = 1;
								} else {
										player.Pause ();
								}
						}
			
						if (bindex == 2) {
								
								if (Runput.UP) {
										confirm = 0;
					
										if (sindex > 0)
												navSound.Play ();
										sindex--;
									
								}
					
								if (Runput.DOWN) {
										confirm = 0;
										if (sindex < scount - 1)
												navSound.Play ();
										sindex++;
								}
						}
						
						if (Runput.LEFT) {
								confirm = 0;
								if (bindex > 0)
										navSound.Play ();
								bindex--;
						}
					
						if (Runput.RIGHT) {
								confirm = 0;
								if (bindex < buttons.Count - 1)
										navSound.Play ();
								bindex++;
						}
						
						
						sindex = Mathf.Clamp (sindex, 0, scount - 1);
				
						if (Runput.SELECT) {
								if (bindex == 0) {
										Menu ();
								} else if (bindex == 1) {
										Load ();
								} else if (bindex == 2) {
										switch (sindex) {
										case 0:
												// Volume cycles through 0..4 and wraps from 4 back
												// to 0.
												Settings.MusicVol = (Settings.MusicVol + 1) % 5;
												break;
										case 1:
												Settings.SoundVol = (Settings.SoundVol + 1) % 5;
												break;
										case 2: 
												Runput.Bindings.Jump.ListenForBinding ();
												break;
										case 3:
												Runput.Bindings.Gun.ListenForBinding ();
												break;
										case 4:
												Runput.Bindings.Restart.ListenForBinding ();
												break;
										case 5: 
												// Deleting all PlayerPrefs also drops the stored
												// volumes, VSync and window size, so the Settings
												// getters write their defaults again. Saved progress
												// lives in GameState's own file and is kept.
												Runput.Bindings.Reset ();
												PlayerPrefs.DeleteAll();
												Settings.Apply ();
												break;
										case 6:
												Settings.Windowed = !Settings.Windowed;
												break;
										case 7: 
												Settings.VSync = (Settings.VSync + 1) % 2;
												break;
										case 8:
												// The third press in a row unlocks every level of
												// every Talky and rebuilds the list. Later presses
												// push confirm past 3 and do nothing.
												confirm ++;
												if (confirm == 3) {
														GameState.Instance.UnlockEverything (Talky.Talkies.SelectMany ((t) => t.Levels).ToArray ());
														BuildMenu ();
												}
						break;
										case 9:
						                        confirm ++;
						                        if (confirm == 3) {
						                                GameState.Instance.Clear ();
						                                Menu ();
						                        }
						                        break;
										}	
				
										selectSound.Play ();
										
				
										// Runs after every press in settings, so a VSync change
										// takes effect immediately.
										Settings.Apply ();
								}
						}
		
				}
				bindex = Mathf.Clamp (bindex, 0, buttons.Count - 1);
		
				
				// Blink state flips every 10 frames: frames 0–9 are on, frames 10–19 are off.
				bool flash =  frame / 10 % 2 == 0;
				
				int j = 0;
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.MusicVol;
				// Volume step times 25 gives the percentage shown; step 3 reads 75%.
				sitems [j].Setting.text = (Settings.MusicVol * 25) + "%";
				j++;
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.SoundVol;
				sitems [j].Setting.text = (Settings.SoundVol * 25) + "%";
				j++;
		
				var actions = Runput.Bindings.Actions.ToArray ();
				var jump = Controls (Runput.Bindings.Jump, Runput.Bindings.AltJump);
				var bad_jump = !Valid (Runput.Bindings.Jump, actions) || !Valid (Runput.Bindings.AltJump, actions);
				// If Valid fails for either key of a binding, its text goes blank on flash frames
				// so the row blinks.
				jump = bad_jump && flash ? string.Empty : jump;
				
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.JumpBinding;
				// While waiting for a key, the row shows a blinking underscore instead of the
				// bound keys.
				sitems [j].Setting.text = (Runput.Bindings.Jump.IsListeningForBinding && sindex == j ? (flash ? string.Empty : "_") : jump);
				j++;		
				var shoot = Controls (Runput.Bindings.Gun, Runput.Bindings.AltGun);
				var bad_gun = !Valid (Runput.Bindings.Gun, actions) || !Valid (Runput.Bindings.AltGun, actions);
				shoot = bad_gun && flash ? string.Empty : shoot;
				
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.ShootBinding; 
				sitems [j].Setting.text = (Runput.Bindings.Gun.IsListeningForBinding ? (flash? string.Empty : "_") : shoot);
				j++;
				
				var restart = Controls (Runput.Bindings.Restart, Runput.Bindings.AltRestart);
				var bad_restart = !Valid (Runput.Bindings.Restart, actions) || !Valid (Runput.Bindings.AltRestart, actions);
				restart = bad_restart && flash ? string.Empty : restart;
				
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.RestartBinding;
				sitems [j].Setting.text = (Runput.Bindings.Restart.IsListeningForBinding ? (flash? string.Empty : "_") : restart);
				j++;
				
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.ResetKeys; 	
				sitems [j].Setting.text = string.Empty;
				j++;
				
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.Windowed;
				sitems [j].Setting.text = (Settings.Windowed ? I2.Loc.ScriptLocalization.PauseMenu.Yes : I2.Loc.ScriptLocalization.PauseMenu.No); 
				j++;
				sitems [j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.VSync; 
				sitems [j].Setting.text = (Settings.VSync == 0 ? I2.Loc.ScriptLocalization.PauseMenu.Off : I2.Loc.ScriptLocalization.PauseMenu.On);
				j++;
				
				sitems[j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.UnlockEverything;
				// The first press shows Really, the second blinks AreYouSure; otherwise the row is
				// empty.
				sitems[j].Setting.text = sindex == j && confirm == 1 ? I2.Loc.ScriptLocalization.PauseMenu.Really : (sindex == j && confirm == 2 && flash ? I2.Loc.ScriptLocalization.PauseMenu.AreYouSure : string.Empty);
				j++;
				sitems[j].Label.text = I2.Loc.ScriptLocalization.PauseMenu.ClearSave;
				sitems[j].Setting.text = sindex == j && confirm == 1 ? I2.Loc.ScriptLocalization.PauseMenu.Really : (sindex == j && confirm == 2 && flash ? I2.Loc.ScriptLocalization.PauseMenu.AreYouSure : string.Empty);
				
				for (int i = 0; i < scount; i++) {
					var item = sitems[i];
					// The selected settings row stays highlighted even while another panel is
					// active.
					var c = (i == sindex ? Highlighted : Basic);
					item.Setting.color = c;
					item.Label.color = c;
				}
				
				UpdateItems (bindex == 1);
		
				// The selection bars use the Locked colour only on the level list with a locked
				// level selected.
				selecttop.color = selectbottom.color = (index < openLevels || bindex != 1  ? Highlighted : Locked);
				int d = GameState.Instance.DeathCount (levels [index]);
				if (bindex == 1) {
						if (MenuCam.Mode == GameMode.Trial) {
								Message.text = I2.Loc.ScriptLocalization.PauseMenu.NoSelectTrial;
								DeathCount.text = string.Empty;
								AtomikCount.text = string.Empty;
								AtomikCount.color = Basic;
						} else {
				
				
								if (index < openLevels) {
				
										if (beaten [index]) {
												Message.text = string.Empty;
												
												
												DeathCount.text = string.Format (I2.Loc.ScriptLocalization.PauseMenu.Deaths, d);
												int c = GameState.Instance.CoinCount (levels [index], nightmare);
												AtomikCount.text = string.Format (I2.Loc.ScriptLocalization.PauseMenu.Atomiks, c + "/" + levels [index].Coins);
						
												AtomikCount.color = (c > 0 ? Atomiks : Basic);
						
										} else {
												
												DeathCount.text = string.Format (I2.Loc.ScriptLocalization.PauseMenu.Deaths, d);
												Message.text = string.Empty;
												AtomikCount.text = I2.Loc.ScriptLocalization.PauseMenu.Incomplete;
												AtomikCount.color = Basic;
										}
								} else {
										
										// Locked levels past index 19 show a fixed text when
										// previewing outside Funtown. Otherwise the text names the
										// act before the level's own act: with an actCount of 5
										// and index 12 that is acts[1], and any index below
										// actCount uses acts[0].
										if (index >= 20 && player.talky.WorldName != "Funtown" && MenuCam.Preview)
												Message.text = "Coming Soon!";
										else
												Message.text = string.Format (I2.Loc.ScriptLocalization.PauseMenu.Locked, (Talky.actCount - Talky.skippable) + "/" + Talky.actCount, acts [Mathf.Max (0, index / Talky.actCount - 1)]);
										DeathCount.text = string.Empty;
					
										AtomikCount.text = string.Empty;
										AtomikCount.color = Basic;
								}
						}
				}else if (bindex == 2) {
					DeathCount.text = string.Empty;
					AtomikCount.text = string.Empty;
					switch (sindex) {
					case 0:
						Message.text = I2.Loc.ScriptLocalization.PauseMenu.MusicVolContext;
						break;
					case 1:
						Message.text = I2.Loc.ScriptLocalization.PauseMenu.SoundVolContext;
						break;
					case 2:
						// Each binding row shows the duplicate-key warning when its Valid check
						// fails, and otherwise shows RestartBindingContext.
						Message.text = (!bad_jump ? 
						                I2.Loc.ScriptLocalization.PauseMenu.RestartBindingContext :
						                I2.Loc.ScriptLocalization.PauseMenu.duplicatekey);
						break;
					case 3:
						Message.text = (!bad_gun ? 
						                I2.Loc.ScriptLocalization.PauseMenu.RestartBindingContext :
						                I2.Loc.ScriptLocalization.PauseMenu.duplicatekey);
						break;
					case 4:
						Message.text = (!bad_restart ? 
						                I2.Loc.ScriptLocalization.PauseMenu.RestartBindingContext :
						                I2.Loc.ScriptLocalization.PauseMenu.duplicatekey);
						break;
					case 5:
						Message.text = I2.Loc.ScriptLocalization.PauseMenu.ResetKeysContext;
						break;
					case 6:
						Message.text = I2.Loc.ScriptLocalization.PauseMenu.WindowedContext;
						break;
					case 7:
						Message.text = I2.Loc.ScriptLocalization.PauseMenu.VSyncContext;
						break;
					case 8:
						if (confirm == 1 || confirm == 2)
							Message.text = I2.Loc.ScriptLocalization.PauseMenu.ConfirmContext;
						else 
							Message.text = I2.Loc.ScriptLocalization.PauseMenu.UnlockEverythingContext;
						
						break;
						case 9:
						if (confirm == 1 || confirm == 2)
							Message.text = I2.Loc.ScriptLocalization.PauseMenu.ConfirmContext;
						else 
							Message.text = I2.Loc.ScriptLocalization.PauseMenu.ClearSaveContext;
						
						break;
					}
				} else {
						Message.text = string.Empty;
						DeathCount.text = string.Empty;
						AtomikCount.text = string.Empty;
				}
		
				// On the list, the action text is Continue or Play for the current level, Select
				// for an open level and LockedSelect for a locked one. The other panels always
				// show Select.
				LevelText.text = bindex == 1 ? (index == currentLevel ? (Continuing ? I2.Loc.ScriptLocalization.PauseMenu.Continue : I2.Loc.ScriptLocalization.PauseMenu.Play) : (index < openLevels ? I2.Loc.ScriptLocalization.PauseMenu.Select : I2.Loc.ScriptLocalization.PauseMenu.LockedSelect)) : I2.Loc.ScriptLocalization.PauseMenu.Select;
				
				
				
				for (int i = 0; i < buttons.Count; i++) {
						// The selected button gets a filled Basic background with black text; the
						// others are clear with Basic text.
						buttons [i].GetComponent<Image> ().color = (i == bindex ? Basic : Color.clear);
						buttons [i].GetComponentInChildren<Text> ().color = (i == bindex ? Color.black : Basic);
				}
				for (int i = 0; i < panels.Count; i ++) {
						panels [i].gameObject.SetActive (i == bindex); 
				}

		
		// Scrolls both lists to their current selections every frame.
		SnapIndex ();
		SnapSettings ();	
		}
}
