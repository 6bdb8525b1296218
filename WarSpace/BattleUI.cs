/*
 * Runs the battle screen's top-level UI. Awake publishes this component as Instance, restores the
 * music and sound-effect toggles from the local player's settings and wires their handlers. Start
 * then subscribes to the battle's phase changes and to the withdraw popup and button.
 * OnPhaseChange shows and hides the arrival, planning, waiting and end panels, picking the legacy
 * or newer variant from Battle.Type. A withdraw sends a runtime request whose completion moves the
 * battle to PlanningAwaitOpponent. At game end a coroutine polls for the result before showing the
 * end panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleUI : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so other battle UI components, such as the abilities
	/// panel, can reach this object only while it exists.
	/// </summary>
	public static BattleUI Instance { get; private set; }

	public UICamera Camera2d;
	public Battle_Camera Camera3d;
	
	
	public BattleUI_Arrival Arrival;
	public BattleUI_Arrival2 Arrival2;
	public BattleUI_Planning Planning;
	public BattleUI_GameEnd GameEnd;
	public BattleUI_GameEnd2 GameEnd2;
	public BattleUI_PlanningWait PlanningWait;
	
	
	public UIButton withdrawButton;

	public MenuUI_Popup withdrawPopup;
	public BattleUI_WithdrawPopup battleWithdrawPopup;
	public BattleUI_InProgress2 battleInProgress;
	public Battle_MovementArea movementArea;
	public BattleUI_Abilities Abilities;
	
	public Battle_ArrivalAnimation ArrivalAnimationSequence;
	
	public BattleUI_CombatLog combatLog;

	public UIToggle musicToggle;
	public UIToggle sfxToggle;
	public UIToggle combatLogToggle;
	
	
	public MenuUI_LoggedInElsewhere LoggedInElsewhere;
	public MenuUI_ConnectionLostPopup ConnectionLostPopup;
	public MenuUI_Version VersionMismatch;
	
	
	public GameObject hostileTag;
	
	private void Awake() {
		Battle_Offline.Init();
		
		BattleUI.Instance = this;
		EventDelegate.Add(musicToggle.onChange, OnEnableMusicChange);
		EventDelegate.Add(sfxToggle.onChange, OnSfxToggleChange);
		EventDelegate.Add(combatLogToggle.onChange, OnCombatLogToggle);

		// These assignments happen after the handlers above are added, so a value that differs
		// from the toggle's current state can run those handlers, which write the setting back and
		// save it.
		musicToggle.value = Player.Local.Music;
		sfxToggle.value = Player.Local.SoundEffects;
		
		// Sets the icon to match the restored value; OnSfxToggleChange keeps it in step on later
		// changes.
		if (sfxToggle.value) {
			sfxToggle.GetComponent<ToggleExtender>().icon.spriteName = "sfx_on";
		} else {
			sfxToggle.GetComponent<ToggleExtender>().icon.spriteName = "sfx_off";
		}
	}
	

	private void Start() {
		// Battle.Instance is dereferenced here, so the Battle component must have set its instance
		// before this Start runs.
		Battle.Instance.PhaseChanged += OnPhaseChange;
		withdrawPopup.OnPopupClosed += OnWithdrawClose;
		EventDelegate.Add(withdrawButton.onClick, OnWithdrawClick);

		Camera3d.HostileShip = Battle.Instance.HostileShip;
		Camera3d.LocalShip = Battle.Instance.LocalShip;
		
		LoggedInElsewhere.gameObject.SetActive(true);
		ConnectionLostPopup.gameObject.SetActive(true);
		VersionMismatch.gameObject.SetActive(true);
	}

	public void OnCombatLogToggle() {
		Debug.Log("Combat log toggle");
		combatLog.gameObject.SetActive(combatLogToggle.value);
	}
	
	private void OnEnableMusicChange () {
		Player.Local.Music = musicToggle.value;
		// A new track starts only when nothing is playing and the arrival animation is inactive;
		// Random.Range with int bounds excludes the upper bound, so with 3 clips the index is 0, 1
		// or 2.
		if (Player.Local.Music) {
			//if currently turned off then resume playback
			if (!Battle.Instance.GetComponent<AudioSource>().isPlaying && !ArrivalAnimationSequence.gameObject.activeInHierarchy) {
				Battle.Instance.GetComponent<AudioSource>().clip = Battle.Instance.BattleMusic[UnityEngine.Random.Range(0, Battle.Instance.BattleMusic.Length)];
				Battle.Instance.GetComponent<AudioSource>().Play();
			}
		} else {
			// Turning music off stops both the arrival animation's audio source and the battle's.
			ArrivalAnimationSequence.GetComponent<AudioSource>().Stop();
			Battle.Instance.GetComponent<AudioSource>().Stop();
		}
		
		// Saves the whole local player state under the "local" key after each change.
		Utilities.SaveState(Player.Local, "local");
	}
	
	private void OnSfxToggleChange () {
		Player.Local.SoundEffects = sfxToggle.value;
		if (sfxToggle.value) {
			sfxToggle.GetComponent<ToggleExtender>().icon.spriteName = "sfx_on";
		} else {
			sfxToggle.GetComponent<ToggleExtender>().icon.spriteName = "sfx_off";
		}

		// Sets NGUI's global sound volume to 1 or 0, so effects played through NGUI are muted
		// rather than stopped.
		NGUITools.soundVolume = (sfxToggle.value) ? 1 : 0;
		
		Utilities.SaveState(Player.Local, "local");
	}
	
	
	private void OnWithdrawClose () {
		// Only an Ok close acts; the withdraw toggle in the withdraw popup then chooses between
		// sending a withdraw request and loading the "menus" scene directly.
		if (withdrawPopup.Result == MenuUI_Popup.CloseReason.Ok) {
			if (battleWithdrawPopup.withdraw.value) {
				// A disabled button can no longer be clicked, so the popup cannot be reopened from
				// it to send a second withdraw.
				withdrawButton.isEnabled = false;
				Battle.Instance.LocalShip.Withdrawing = true;
				Battle.Instance.ManualWithdraw = true;
				
				// The request carries the function code "10" as a string and the id of the
				// player's selected ship.
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("f",Convert.ToString("10"));
				data.Add("sid",Player.Local.Ships[Player.Local.SelectedShipIndex].Id);

				var request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
				request.OnComplete += OnWithdrawSent;
			} else {
				Application.LoadLevel("menus");
			}
		}
	}

	/// <summary>
	/// Sends the same request as the Ok path of OnWithdrawClose, but with no popup, without
	/// disabling the button and without setting ManualWithdraw.
	/// </summary>
	public void ForceWithdraw() {
		Battle.Instance.LocalShip.Withdrawing = true;
				
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("f",Convert.ToString("10"));
		data.Add("sid",Player.Local.Ships[Player.Local.SelectedShipIndex].Id);

		var request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
		request.OnComplete += OnWithdrawSent;
	}
	
	private void OnWithdrawClick () {
		withdrawPopup.gameObject.SetActive(true);
	}

	/// <summary>
	/// Does not inspect whether the request succeeded; the phase moves whenever OnComplete fires.
	/// </summary>
	private void OnWithdrawSent () {
		Battle.Instance.CurrentPhase = Battle.Phase.PlanningAwaitOpponent;
	}
	
	
	/// <summary>
	/// Only pass 1 is handled. Each phase hides the panels of other phases, touching only the
	/// Arrival or Arrival2 variant that matches Battle.Type.
	/// </summary>
	private void OnPhaseChange (int pass) {
		if (pass == 1) {
			if (Battle.Instance.CurrentPhase == Battle.Phase.Arrival) {
				if (Battle.Type == Battle.BattleType.Legacy) {
					Arrival.gameObject.SetActive(true);
				} else {
					Arrival2.gameObject.SetActive(true);
				}
				PlanningWait.gameObject.SetActive(false);
				PlanningWait.gameObject.SetActive(false);
			} else if (Battle.Instance.CurrentPhase == Battle.Phase.Planning) {
				PlanningWait.gameObject.SetActive(false);
				// While the arrival animation is still active, this call leaves the planning panel
				// hidden.
				if (!ArrivalAnimationSequence.gameObject.activeInHierarchy) {
					PlanningWait.gameObject.SetActive(false);
					if (Battle.Type == Battle.BattleType.Legacy) {
						Arrival.gameObject.SetActive(false);
					} else {
						Arrival2.gameObject.SetActive(false);
					}
					Planning.gameObject.SetActive(true);
				}
			} else if (Battle.Instance.CurrentPhase == Battle.Phase.PlanningAwaitOpponent) {
				if (Battle.Type == Battle.BattleType.Legacy) {
					Arrival.gameObject.SetActive(false);
				} else {
					Arrival2.gameObject.SetActive(false);
				}
				Planning.gameObject.SetActive(false);
				PlanningWait.gameObject.SetActive(true);
			} else if (Battle.Instance.CurrentPhase == Battle.Phase.Combat) {
				// An open withdraw popup is closed as soon as combat begins.
				if (withdrawPopup.gameObject.activeInHierarchy) withdrawPopup.Close();
				PlanningWait.gameObject.SetActive(false);
				if (Battle.Type == Battle.BattleType.Legacy) {
					Arrival.gameObject.SetActive(false);
				} else {
					Arrival2.gameObject.SetActive(false);
				}
				Planning.gameObject.SetActive(false);
			} else if (Battle.Instance.CurrentPhase == Battle.Phase.GameEnd) {
				PlanningWait.gameObject.SetActive(false);
				if (Battle.Type == Battle.BattleType.Legacy) {
					Arrival.gameObject.SetActive(false);
				} else {
					Arrival2.gameObject.SetActive(false);
				}
				Planning.gameObject.SetActive(false);
				// The end panel is shown later by the coroutine, not here.
				StartCoroutine("DelayedGameEndShow");
			} else if (Battle.Instance.CurrentPhase == Battle.Phase.CombatAwaitOpponent) {
				PlanningWait.gameObject.SetActive(true);
			} else if (Battle.Instance.CurrentPhase == Battle.Phase.AwaitStart) {
				PlanningWait.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Pending game-result request, or null when none is in flight; retrievedGameResult ends the
	/// polling once a successful response arrives.
	/// </summary>
	Request getGameResult;
	bool retrievedGameResult;
	
	private IEnumerator DelayedGameEndShow () {
		// A GameId of -1 skips the server query and simply shows the end panel after 8 seconds.
		if (Battle.GameId != -1) {
			// If a query is already pending or the result is already in, the coroutine ends
			// without showing any panel.
			if (getGameResult == null && !retrievedGameResult) {
				// Each round waits 8 seconds, sends function "19" with the game id, then rechecks
				// every second. If the first reply succeeds within that second, the panel appears
				// after about 9 seconds.
				while (!retrievedGameResult) {
					if (getGameResult == null) {
						yield return new WaitForSeconds(8);
						
			 			Dictionary<string, object> data = new Dictionary<string, object>();
						data.Add("f",Convert.ToString("19"));
						data.Add("gid",Battle.GameId);
						getGameResult = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
						getGameResult.OnComplete += OnGetResultComplete;
					}
					yield return new WaitForSeconds(1);
				}

				if (Battle.Type == Battle.BattleType.Legacy) {
					GameEnd.gameObject.SetActive(true);
				} else {
					GameEnd2.gameObject.SetActive(true);
				}
			}
		} else {
			yield return new WaitForSeconds(8);
			if (Battle.Type == Battle.BattleType.Legacy) {
				GameEnd.gameObject.SetActive(true);
			} else {
				GameEnd2.gameObject.SetActive(true);
			}
		}
	}

	private void OnGetResultComplete () {
		if (Request.current.successful) {
			Dictionary<string, object> response = Request.current.Response;
			// The reward is read from the response's "eonars" entry and parsed as a float.
			GameEnd.salvageReward = float.Parse(response["eonars"].ToString());
			retrievedGameResult = true;
		}
		// Runs whether or not the request succeeded; clearing getGameResult lets the next polling
		// round send a fresh query.
		getGameResult.OnComplete -= OnGetResultComplete;
		getGameResult = null;
	}
	

	
	private void OnDestroy () {
		BattleUI.Instance = null;
	}
}
