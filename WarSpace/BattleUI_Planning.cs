/*
 * Drives the planning phase of a battle round: it enables the weapon and defence toggles, shows
 * player portraits and health indicators, and runs a 30-second countdown that commits the round
 * automatically when it expires. On each enable it reads the local ship's state and queues crew
 * messages about defence damage, hull damage, enemy scans, defence regeneration and hull repair.
 * Regeneration and repair are applied to the ship here too. A single coroutine plays the queued
 * messages one at a time, and some queue positions also trigger a sound, flash or effect. The
 * toggle handlers write the chosen weapon and defence into the local ship and refresh the damage
 * and defence readouts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleUI_Planning : MonoBehaviour {
  public BattleUI_DistanceRuler DistanceRuler;
	public UIButton Play;
  public UIToggle Laser;
  public UIToggle Cannon;
  public UIToggle Missile;
  public UIToggle Shield;
  public UIToggle Armor;
  public UIToggle PointDefence;
  public UILabel roundIndicator;
  public UILabel localPlayerLabel;
  public UILabel hostilePlayerLabel;
  public UILabel laserDamageEstimate;
  public UILabel cannonDamageEstimate;
  public UILabel missileDamageEstimate;
  public UILabel shieldDefense;
  public UILabel armorDefense;
  public UILabel pointDefense;
  public UILabel microJump;
  public UISprite localPlayerPicture;
  public UISprite hostilePlayerPicture;
  public UISprite laserSprite;  
  public UISprite cannonSprite;  
  public UISprite missileSprite;  
  public BattleUI_ShipHealthIndicator enemyHealthIndicator;
  public BattleUI_ShipHealthIndicator friendlyHealthIndicator;
  public BattleUI_HostileTag enemyShipTag;
  public GameObject messagePrompt;
  public UILabel messagePromptLabel;
  public AudioClip commsClip;
  
  public AudioClip lowHealthAlarm;
  /// <summary>
  /// Hull fraction seen at the previous enable, starting at full. A hull message is queued only
  /// when the fraction has fallen since then, so an unchanged or repaired hull gives no message.
  /// </summary>
  private float lastHullPercent = 1f;
  
  public AudioClip scannerSound;
  
  public AudioClip tick;
  /// <summary>
  /// Set the first time an enemy deep scan is reported and never cleared here, so that alert
  /// appears at most once for this component's lifetime.
  /// </summary>
  private bool hasShownScanAlert = false;
  /// <summary>
  /// Bounds of the current 30-second planning window. Timer reads only roundEnd, which both
  /// OnEnable and Timer set.
  /// </summary>
  private DateTime roundStart;
  private DateTime roundEnd;
  
  public UILabel timerText;
  public UISlider timerSlider;
 
  /// <summary>
  /// Positions, counted from zero, of special messages in the queue for this planning phase, or -1
  /// if there is none. MessageQueue counts the messages it plays and compares that count against
  /// these to choose an extra effect. The positions are only right because OnDisable empties the
  /// queue between phases.
  /// </summary>
  int lowHealthIndex = -1;
  int scanIndex = -1;
  int forwardIndex = -1;
  int rearIndex = -1;
  int repairIndex = -1;
  int regenIndex = -1;
  
  /// <summary>
  /// True while a MessageQueue coroutine is running. AddMessageToQueue checks it so that only one
  /// player runs at a time.
  /// </summary>
  bool messagesShown = false;
  List<string> queuedMessages = new List<string>();
  /// <summary>
  /// Set on each enable so the first message of a phase waits briefly before it appears. Later
  /// messages in the same phase show without that wait.
  /// </summary>
  bool doMessageDelay = false;
  
  public GameObject regenPrefab;
  public GameObject repairPrefab;
  public GameObject scanPrefab;
  public AudioClip regenSound;
  public AudioClip repairSound;
  
  /// <summary>
  /// Wires each NGUI toggle's select event and the play button's click to the handlers below. It
  /// also listens for the 3D camera finishing its move, which is when the ruler and defence markers
  /// are shown.
  /// </summary>
  void Start () {
    UIEventListener.Get (Play.gameObject).onClick += OnPlayClick;
    UIEventListener.Get (Laser.gameObject).onSelect += OnLaserSelect;
    UIEventListener.Get(Cannon.gameObject).onSelect += OnCannonSelect;
    UIEventListener.Get(Missile.gameObject).onSelect += OnMissileSelect;
    UIEventListener.Get(Shield.gameObject).onSelect += OnShieldSelect;
    UIEventListener.Get(Armor.gameObject).onSelect += OnArmorSelect;
    UIEventListener.Get(PointDefence.gameObject).onSelect += OnPointDefenceSelect;
    BattleUI.Instance.Camera3d.CameraMovementComplete += OnCameraMovementComplete;
  }
  
  /// <summary>
  /// Counts down 30 seconds, sets the slider to the fraction of time left and writes the whole
  /// seconds left into the label. In the last 6 seconds the bar turns red and a tick plays once per
  /// second. When time runs out, the controls are locked and the round is committed for the player.
  /// </summary>
  IEnumerator Timer() {
    roundStart = DateTime.Now;
    roundEnd = DateTime.Now.AddSeconds(30d);
    
    timerSlider.foregroundWidget.color = new Color(0.25f, 0.25f, 1f, 0.5f);
    
    int currentSecond = 30;
    
    // Time is taken from the wall clock rather than from frame counts, so the bar stays correct
    // when frames are slow or skipped.
    while (gameObject.activeInHierarchy) {
      double remainingSeconds = (roundEnd - DateTime.Now).TotalSeconds;
      timerSlider.value = (float) (remainingSeconds / 30d);
    
      yield return new WaitForEndOfFrame();
      
      // currentSecond still holds the previous frame's truncated value at this point. For example,
      // if it was 5 and 4.7 seconds now remain, (int) gives 4, which differs, so exactly one tick
      // plays as the count moves from 5 to 4.
      if (remainingSeconds < 6d) {
        timerSlider.foregroundWidget.color = new Color(1f, 0.25f, 0.25f, 0.5f);
        // A negative remainder ends the loop. The label then keeps its last value until the
        // auto-commit text replaces it.
        if (remainingSeconds < 0d) {
          break;
        } else {          
          if ((int) remainingSeconds != currentSecond) {
            NGUITools.PlaySound(tick);
          }  
        }
      } 
      currentSecond = (int) remainingSeconds;    
   
      timerText.text = currentSecond.ToString("0");
    }
    
    timerText.text = "Auto committing...";
    
    Play.isEnabled = false;
    Laser.GetComponent<Collider>().enabled = false;
    Cannon.GetComponent<Collider>().enabled = false;
    Missile.GetComponent<Collider>().enabled = false;
    Shield.GetComponent<Collider>().enabled = false;
    Armor.GetComponent<Collider>().enabled = false;
    PointDefence.GetComponent<Collider>().enabled = false;
    
    // The auto-commit only goes through if the battle is still planning. This stops a late timer
    // from committing a round that has already moved on, for example after the player pressed play
    // and combat began.
    if (Battle.Instance.CurrentPhase == Battle.Phase.Planning) {
      BattleUI.Instance.Planning.OnPlayClick(null);
    }
  }
  
  /// <summary>
  /// Commits the player's choices: it locks the play button and every toggle and flags the local
  /// ship as ready. A GameId of -1 marks a battle with no game id, and in that case the combat
  /// coroutine is started on Battle directly.
  /// </summary>
  public void OnPlayClick (GameObject obj) {    
    Play.isEnabled = false;
    
    Battle.Instance.LocalShip.RoundReady = true;  
    
    Laser.GetComponent<Collider>().enabled = false;
    Cannon.GetComponent<Collider>().enabled = false;
    Missile.GetComponent<Collider>().enabled = false;
    Shield.GetComponent<Collider>().enabled = false;
    Armor.GetComponent<Collider>().enabled = false;
    PointDefence.GetComponent<Collider>().enabled = false;
    
    if (Battle.GameId == -1) {
      Battle.Instance.StartCoroutine("StartCombatLocal");
    }   
  }
  
  /// <summary>
  /// Prepares the planning screen a few frames after enable. It unlocks the toggles, clears
  /// one-round abilities the local ship used last round, and binds the ruler, health indicators and
  /// portraits to the two ships. It then applies the enemy's disruptor, refreshes the readouts and,
  /// from round 2 on, plays the enemy's regeneration and repair effects.
  /// </summary>
  IEnumerator DelayedUpdate() {
    // It waits three end-of-frame points before reading any ship or player state.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    Battle_Ship ship = Battle.Instance.LocalShip;    
    
    Laser.GetComponent<Collider>().enabled = true;
    Cannon.GetComponent<Collider>().enabled = true;
    Missile.GetComponent<Collider>().enabled = true;
    Shield.GetComponent<Collider>().enabled = true;
    Armor.GetComponent<Collider>().enabled = true;
    PointDefence.GetComponent<Collider>().enabled = true;
    // An airstrike used last round clears both flags, so the ability cannot be used again.
    if (Battle.Instance.LocalShip.PerformsAirstrike) {
      Battle.Instance.LocalShip.CanAirstrike = false;
      Battle.Instance.LocalShip.PerformsAirstrike = false;
    }
    
    DistanceRuler.object1 = Battle.Instance.LocalShip.gameObject;
    DistanceRuler.object2 = Battle.Instance.HostileShip.gameObject;
    
    friendlyHealthIndicator.owningShip = Battle.Instance.LocalShip;
    enemyHealthIndicator.owningShip = Battle.Instance.HostileShip;
    friendlyHealthIndicator.owningName = Player.Local.Username;
    enemyHealthIndicator.owningName = Battle.HostilePlayerData.Username;
    
    friendlyHealthIndicator.gameObject.SetActive(true);
    enemyHealthIndicator.gameObject.SetActive(true);
    
    // A profile texture is shown in place of the sprite only when the player opted in and the
    // texture has loaded. Otherwise the sprite is shown and the texture cleared, so the two never
    // overlap.
    if (Player.Local.UseFacebookProfilePicture && Battle.Instance.LocalPlayerFacebookTexture != null) {
      localPlayerPicture.enabled = false;
      localPlayerPicture.gameObject.GetComponent<UITexture>().enabled = true;      
      localPlayerPicture.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.LocalPlayerFacebookTexture;      
    } else {
      localPlayerPicture.spriteName = Player.Local.SpriteName;
      localPlayerPicture.enabled = true;
      localPlayerPicture.gameObject.GetComponent<UITexture>().enabled = false;      
      localPlayerPicture.gameObject.GetComponent<UITexture>().mainTexture = null;      
    }
    
    if (Battle.HostilePlayerData.UseFacebookProfilePicture && Battle.Instance.HostilePlayerFacebookTexture != null) {
      hostilePlayerPicture.enabled = false;
      hostilePlayerPicture.gameObject.GetComponent<UITexture>().enabled = true;      
      hostilePlayerPicture.gameObject.GetComponent<UITexture>().mainTexture = Battle.Instance.HostilePlayerFacebookTexture;      
    } else {
      hostilePlayerPicture.spriteName = Battle.HostilePlayerData.SpriteName;
      hostilePlayerPicture.enabled = true;
      hostilePlayerPicture.gameObject.GetComponent<UITexture>().enabled = false;      
      hostilePlayerPicture.gameObject.GetComponent<UITexture>().mainTexture = null;      
    }
    
    // All three weapon toggles are shown first, so a weapon hidden by last round's disruptor comes
    // back unless it is disrupted again now.
    Laser.gameObject.SetActive(true);
    Cannon.gameObject.SetActive(true);
    Missile.gameObject.SetActive(true);
    
    // The enemy's disruptor hides one weapon toggle. If that was the player's current pick, the
    // choice moves on in the order laser, cannon, missile, laser, and a message explains why. For
    // example, a disrupted cannon with cannon selected switches the selection to missile.
    if (Battle.Instance.HostileShip.PerformsDisrupt) {
      if (Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Laser) {
        Laser.gameObject.SetActive(false);
        if (ship.NextAttack == Battle_Ship.Weapon.Laser) {
          BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Our lasers have been disabled by their [FF9999]Disruptor[FFFFFF]!");            
          Cannon.value = true;
          ship.NextAttack = Battle_Ship.Weapon.Cannon;
        }
      } else if (Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Cannon) {
        Cannon.gameObject.SetActive(false);
        if (ship.NextAttack == Battle_Ship.Weapon.Cannon) {
          BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Our Cannons have been disabled by their [FF9999]Disruptor[FFFFFF]!");            
          Missile.value = true;
          ship.NextAttack = Battle_Ship.Weapon.Missile;
        }        
      } else if (Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Missile) {
        Missile.gameObject.SetActive(false);
        if (ship.NextAttack == Battle_Ship.Weapon.Missile) {
          BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering:[FFFFFF] Our Missiles have been disabled by their [FF9999]Disruptor[FFFFFF]!");            
          Laser.value = true;
          ship.NextAttack = Battle_Ship.Weapon.Laser;
        }
      }
    } else {
      Laser.enabled = true;
      Cannon.enabled = true;
      Missile.enabled = true;
    }
    
    // A disruptor or micro-jump the local ship used last round has its button disabled for this
    // round and its flag cleared. An unused one has its button re-enabled.
    if (Battle.Instance.LocalShip.PerformsDisrupt) {
      BattleUI.Instance.Abilities.disruptor.isEnabled = false;
      Battle.Instance.LocalShip.PerformsDisrupt = false;
    } else {
      BattleUI.Instance.Abilities.disruptor.isEnabled = true;
    }
    
    if (ship.PerformsMicroJump) {
      BattleUI.Instance.Abilities.microJump.isEnabled = false;
      ship.PerformsMicroJump = false;
    } else {
      BattleUI.Instance.Abilities.microJump.isEnabled = true;
    }
    
    BattleUI.Instance.movementArea.gameObject.SetActive(true);
    
    Play.isEnabled = true;
    
    RenderUI();
    
    BattleUI.Instance.Abilities.RefreshUI();
    
    // From round 2 on, the enemy's regeneration effects play on its ship. Defence regeneration
    // goes first, with a 1.5 second pause before the repair effect.
    if (Battle.Round > 1) {
      if (Battle.Instance.HostileShip.DefenseRegen) {
        GameObject rep = GameObject.Instantiate(regenPrefab) as GameObject;
        rep.transform.parent = Battle.Instance.HostileShip.transform;
        rep.transform.localPosition = Vector3.zero;
        rep.transform.localScale = Vector3.one;
        NGUITools.PlaySound(regenSound);
      
        yield return new WaitForSeconds(1.5f);
      }
      
      if (Battle.Instance.HostileShip.HealthRegen) {
        GameObject rep = GameObject.Instantiate(repairPrefab) as GameObject;
        rep.transform.parent = Battle.Instance.HostileShip.transform;
        rep.transform.localPosition = Vector3.zero;
        rep.transform.localScale = Vector3.one;
        NGUITools.PlaySound(repairSound);        
      }
    }
    
  }
  
  /// <summary>
  /// Starts a new planning phase. It resets message state and the special-message positions, then
  /// queues warnings drawn from the local ship's condition. Defence regeneration and hull repair
  /// are applied to the ship here, before DelayedUpdate renders the readouts.
  /// </summary>
  void OnEnable() {
    messagesShown = false;
    doMessageDelay = true;
    
    Battle.firstStrikeBonus = false;
    
    BattleUI.Instance.battleInProgress.gameObject.SetActive(false);

    StartCoroutine("DelayedUpdate");
    StartCoroutine("Timer");
    
    Battle_Ship ship = Battle.Instance.LocalShip;
    
    lowHealthIndex = -1;
    scanIndex = -1;
    forwardIndex = -1;
    rearIndex = -1;
    regenIndex = -1;
    repairIndex = -1;
    
    // The defence warned about is the one that counters the enemy's pending weapon or airstrike:
    // shields for laser, armour for cannon, point defence for missile. Only the first matching
    // weapon branch runs.
    if (Battle.Instance.HostileShip.NextAttack == Battle_Ship.Weapon.Laser ||
        (Battle.Instance.HostileShip.PerformsAirstrike && Battle.Instance.HostileShip.NextAirstrike == Battle_Ship.Weapon.Laser)) {
      // Section 0 is forward and section 1 is rear. A fraction above 0.4 and below 0.75 counts as
      // damaged, above 0 up to 0.4 as heavy, and 0 or less as failed. From 0.75 upward no message
      // is queued. For example, 0.75 itself gets no message, while 0.4 counts as heavy.
      if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 0) > 0.4f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 0) < 0.75f) {
        // The position is recorded before the add, so it equals the new message's place in the
        // queue. That holds only if the add is not skipped as a duplicate.
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward shields have taken damage.");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 0) > 0f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 0) <= 0.4f) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward shields have taken heavy damage!");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 0) <= 0) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward shields have failed!!");
      }
      
      if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 1) > 0.4f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 1) < 0.75f) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear shields have taken damage.");   
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 1) > 0f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 1) <= 0.4f) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear shields are critical!");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Shield, 1) <= 0) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear shields have failed!!");
      }  
    } else if (Battle.Instance.HostileShip.NextAttack == Battle_Ship.Weapon.Cannon ||
               (Battle.Instance.HostileShip.PerformsAirstrike && Battle.Instance.HostileShip.NextAirstrike == Battle_Ship.Weapon.Cannon)) {
      if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 0) > 0.4f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 0) < 0.75f) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward armour is damaged.");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 0) > 0 && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 0) <= 0.4f) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward armour is heavily damaged!");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 0) <= 0) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: We've lost all forward armour!!");
      }
      
      if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 1) > 0.4f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 1) < 0.75f) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear armour is damaged.");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 1) > 0 && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 1) <= 0.4f) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear armour is heavily damaged!");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.Armour, 1) <= 0) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: We've lost all rear armour!!");
      }
    } else if (Battle.Instance.HostileShip.NextAttack == Battle_Ship.Weapon.Missile ||
               (Battle.Instance.HostileShip.PerformsAirstrike && Battle.Instance.HostileShip.NextAirstrike == Battle_Ship.Weapon.Missile)) {
      if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 0) > 0.4f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 0) < 0.75f) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward point defense ammo is getting low.");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 0) > 0f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 0) <= 0.4f) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our forward point defense ammo is critically low!");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 0) <= 0) {
        forwardIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: We are out of forward point defense ammo!!");
      }
      
      if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 1) > 0.4f && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 1) < 0.75f) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear point defense ammo is getting low.");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 1) > 0 && Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 1) <= 0.4f) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Our rear point defense ammo is critically low!");        
      } else if (Battle.Instance.LocalShip.DefensePercent(Battle_Ship.Defence.PointDefense, 1) <= 0) {
        rearIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: We are out of rear point defense ammo!!");
      }  
    }
    
    if (!hasShownScanAlert && Battle.Instance.HostileShip.PerformsScan) {
      hasShownScanAlert = true;
      scanIndex = queuedMessages.Count;
      BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Tactical[FFFFFF]: Captain, they've [AAAAFF]deep scanned us[FFFFFF].");      
    }
    
    // Current hull over base plus bonus maximum. For example, 600 out of 800 gives 0.75, which
    // falls in the light-damage band.
    float hullIntegrityFraction = Battle.Instance.LocalShip.HullIntegrity / (Battle.Instance.LocalShip.ShipData.HullIntegrity + Battle.Instance.LocalShip.ShipData.HullBonus);
    if (hullIntegrityFraction < lastHullPercent) {
      // The bands are 0.75 up to but not including 0.95 for light, above 0.4 and below 0.75 for
      // major, and 0.4 or less for failing. A drop that still leaves 0.95 or more queues nothing.
      if (hullIntegrityFraction >= 0.75f && hullIntegrityFraction < 0.95f) {
        lowHealthIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering[FFFFFF]: We've taken light outer hull damage.");        
      } else if (hullIntegrityFraction > 0.4f && hullIntegrityFraction < 0.75f) {
        lowHealthIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering[FFFFFF]: We've taken major hull damage!");        
      } else if (hullIntegrityFraction <= 0.4f) {
        lowHealthIndex = queuedMessages.Count;
        BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Engineering[FFFFFF]: Our hull integrity is failing!!");
      }
    }    
    lastHullPercent = hullIntegrityFraction;
    
    
    bool doRegenMessage = false;
    float shieldRegenAmount = 0f;
    float armorRegenAmount = 0f;
    float pointDefenseRegenAmount = 0f;
    
    // Defence regeneration runs only while charges remain. Each of the two sections of each
    // defence type below its maximum gains DRegPc percent of that maximum, capped at the maximum.
    // For example, with a maximum of 200 and DRegPc 10, a section at 150 rises to 170 and one at
    // 195 is capped at 200.
    if (ship.DefenseRegen && ship.ShipData.DReg > 0) {      
      for (int i = 0; i < 2; i++) {
        float maxShield = ship.ShipData.Shield + ship.ShipData.ShieldBonus;
        if (ship.ShieldStrength[i] < maxShield) {
          doRegenMessage = true;
          // The reported amount adds DRegPc once per section restored, so two damaged shield
          // sections at DRegPc 10 are reported as 20%.
          shieldRegenAmount += ship.ShipData.DRegPc;
          ship.ShieldStrength[i] += (maxShield * ship.ShipData.DRegPc * 0.01f);
          if (ship.ShieldStrength[i] > maxShield) {
            ship.ShieldStrength[i] = maxShield;
          }
        }
        
        float maxArmor = ship.ShipData.Armour + ship.ShipData.ArmourBonus;
        if (ship.ArmourStrength[i] < maxArmor) {
          doRegenMessage = true;
          ship.ArmourStrength[i] += (maxArmor * ship.ShipData.DRegPc * 0.01f);
          armorRegenAmount += ship.ShipData.DRegPc;
          if (ship.ArmourStrength[i] > maxArmor) {
            ship.ArmourStrength[i] = maxArmor;
          }
        }
        
        float maxPointDefense = ship.ShipData.PD + ship.ShipData.PointDefenseBonus;
        if (ship.PointDefenseStrength[i] < maxPointDefense) {
          doRegenMessage = true;
          pointDefenseRegenAmount += ship.ShipData.DRegPc;
          ship.PointDefenseStrength[i] += (maxPointDefense * ship.ShipData.DRegPc * 0.01f);
          if (ship.PointDefenseStrength[i] > maxPointDefense) {
            ship.PointDefenseStrength[i] = maxPointDefense;
          }
        }
      }
    }
    
    // regenIndex marks only the first regeneration message queued, so only that one plays the
    // regen effect. One charge is used per round in which any section was restored, and the flag
    // is cleared when charges reach zero.
    if (doRegenMessage) {
      regenIndex = queuedMessages.Count;
      if (shieldRegenAmount > 0) {
        BattleUI.Instance.Planning.AddMessageToQueue(string.Format("[AAFFAA]Engineering:[FFFFFF] Defense Regeneration has restored {0}% power to our shields.", shieldRegenAmount));        
      }
      
      if (armorRegenAmount > 0) {
        BattleUI.Instance.Planning.AddMessageToQueue(string.Format("[AAFFAA]Engineering:[FFFFFF] Defense Regeneration has restored {0}% strength to our armour.", armorRegenAmount));        
      }
      
      if (pointDefenseRegenAmount > 0) {
        BattleUI.Instance.Planning.AddMessageToQueue(string.Format("[AAFFAA]Engineering:[FFFFFF] Defense Regeneration has restored {0}% ammunition to our point-defenses.", pointDefenseRegenAmount));        
      }
      
      ship.ShipData.DReg--;      
      
      if (ship.ShipData.DReg == 0) {
        ship.DefenseRegen = false;
      }      
      
      // The decremented charge count is passed to Utilities.SyncParameter under the "DReg" name.
      Utilities.SyncParameter(ship.ShipData, "DReg", ship.ShipData.DReg);
    }
    
    doRegenMessage = false;
    
    float maxHullIntegrity = ship.ShipData.HullIntegrity + ship.ShipData.HullBonus;
    // The repair cap per round is RbotsPc percent of the maximum hull. For example, a maximum of
    // 1000 with RbotsPc 15 allows 150. A ship at 900 is missing only 100, so it regains 100.
    float allowedRegeneration = maxHullIntegrity * (ship.ShipData.RbotsPc * 0.01f);
    // Repair needs the hull below its maximum, the repair flag set and charges left. Each repair
    // uses one charge, and the flag is cleared at zero.
    if (ship.HullIntegrity < ship.ShipData.HullIntegrity + ship.ShipData.HullBonus && ship.HealthRegen && ship.ShipData.Rbots > 0) {      
      float regeneratedAmount = 0f;
      if (maxHullIntegrity - ship.HullIntegrity >= allowedRegeneration) {
        regeneratedAmount = allowedRegeneration;        
      } else {
        regeneratedAmount = maxHullIntegrity - ship.HullIntegrity;        
      }
      
      ship.HullIntegrity += regeneratedAmount;
      ship.ShipData.Rbots--;
      if (ship.ShipData.Rbots == 0) {
        ship.HealthRegen = false;
      }
      
      Utilities.SyncParameter(ship.ShipData, "Rbots", ship.ShipData.Rbots);
      
      repairIndex = queuedMessages.Count;
      BattleUI.Instance.Planning.AddMessageToQueue(string.Format("[AAFFAA]Engineering:[FFFFFF] Captain, we've repaired {0} points of hull strength.", regeneratedAmount.ToString("0.0")));      
    }
    
    // This restarts the window for the new phase. Timer also sets both values when it begins.
    roundStart = DateTime.Now;
    roundEnd = roundStart.AddSeconds(30d);
    
    StartCoroutine("FlashMicroJump");
  }
  
  /// <summary>
  /// After a one-second delay, the micro-jump label blinks while the local ship has a jump pending:
  /// off for one second, on for one second, then one more second, making a three-second cycle.
  /// Otherwise the label stays hidden and is checked again every second.
  /// </summary>
  IEnumerator FlashMicroJump() {    
    Battle_Ship ship = Battle.Instance.LocalShip;
    
    yield return new WaitForSeconds(1f);
    
    while (gameObject.activeInHierarchy) {    
      if (ship.PerformsMicroJump) {
        microJump.gameObject.SetActive(false);      
        yield return new WaitForSeconds(1f);
        microJump.gameObject.SetActive(true);      
        yield return new WaitForSeconds(1f);
      } else {
        microJump.gameObject.SetActive(false);              
      }
      yield return new WaitForSeconds(1f);
    }
  }
  
  /// <summary>
  /// Identical text already waiting in the queue is not queued again, but every call is still
  /// written to the combat log, tagged with the previous round number.
  /// </summary>
  public void AddMessageToQueue(string message) {
    if (!queuedMessages.Contains(message)) {
      queuedMessages.Add(message);
    }
    
    BattleUI.Instance.combatLog.ShipMessages.Add(new BattleUI_CombatLog.ShipMessage(Battle.Round - 1, message));
    
    // If no player is running, the prompt is hidden and one is started. StartCoroutine runs
    // MessageQueue up to its first yield before it returns, so messagesShown is already true and
    // the next call does not start a second player.
    if (messagesShown == false) {
      messagePrompt.SetActive(false);
      messagePromptLabel.gameObject.SetActive(false);
      StartCoroutine("MessageQueue");
    }
  }
  
  /// <summary>
  /// Plays queued messages in order until the queue is empty. Each message gets a comms sound, the
  /// prompt scaling in, 2.75 seconds of text and the prompt scaling out, about 3.5 seconds in all.
  /// Messages added while it runs are played in the same pass.
  /// </summary>
  IEnumerator MessageQueue() {
    messagesShown = true;
    
    if (doMessageDelay) {
      yield return new WaitForSeconds(0.95f);
      doMessageDelay = false;
    }
    
    int index = 0;
    while (queuedMessages.Count > 0) {
      string message = queuedMessages[0];
      queuedMessages.RemoveAt(0);
      
      NGUITools.PlaySound(commsClip);
      yield return new WaitForSeconds(0.1f);
      
      messagePrompt.SetActive(true);
      messagePromptLabel.gameObject.SetActive(false);
      messagePrompt.transform.localScale = Vector3.one;
      
      // The checks run in a fixed order: low health, scan, rear, forward, repair, then regen. A
      // position that matches more than one index triggers only the first. Each index used is set
      // back to -1 except repair and regen.
      if (index == lowHealthIndex) {
        NGUITools.PlaySound(lowHealthAlarm);
        friendlyHealthIndicator.FlashIndicator();
        lowHealthIndex = -1;
      } else if (index == scanIndex) {
        NGUITools.PlaySound(scannerSound);
        scanIndex = -1;
        
        GameObject scan = GameObject.Instantiate(scanPrefab) as GameObject;
        // Effects are made children of a ship and reset to its local origin and unit scale, so
        // they follow the ship.
        scan.transform.transform.parent = Battle.Instance.HostileShip.transform;
        scan.transform.localScale = Vector3.one;
        scan.transform.localPosition = Vector3.zero;
      } else if (index == rearIndex) {
        Battle.Instance.LocalShip.DefenseThirds[1].Flash();
        rearIndex = -1;
      } else if (index == forwardIndex) {
        Battle.Instance.LocalShip.DefenseThirds[0].Flash();
        forwardIndex = -1;
      } else if (index == repairIndex) {
        GameObject rep = GameObject.Instantiate(repairPrefab) as GameObject;
        rep.transform.parent = Battle.Instance.LocalShip.transform;
        rep.transform.localPosition = Vector3.zero;
        rep.transform.localScale = Vector3.one;
        NGUITools.PlaySound(repairSound);        
      } else if (index == regenIndex) {
        GameObject rep = GameObject.Instantiate(regenPrefab) as GameObject;
        rep.transform.parent = Battle.Instance.LocalShip.transform;
        rep.transform.localPosition = Vector3.zero;
        rep.transform.localScale = Vector3.one;
        NGUITools.PlaySound(regenSound);
      }
      
      iTween.ScaleFrom(messagePrompt, iTween.Hash("scale", new Vector3(0.1f, 0.1f, 1f), "time", 0.25f, "easetype", iTween.EaseType.linear));
      yield return new WaitForSeconds(0.25f);
      messagePromptLabel.text = message;
      messagePromptLabel.gameObject.SetActive(true);
      yield return new WaitForSeconds(2.75f);
      iTween.ScaleTo(messagePrompt, iTween.Hash("scale", new Vector3(0.1f, 0.1f, 1f), "time", 0.15f, "easetype", iTween.EaseType.linear));
      messagePromptLabel.gameObject.SetActive(false);
      
      yield return new WaitForSeconds(0.15f);
      
      messagePrompt.SetActive(false);
      yield return new WaitForSeconds(0.25f);
      index++;
    }
    
    messagesShown = false;
  }
  
  /// <summary>
  /// Runs when the 3D camera settles. It does nothing outside the planning phase. In planning it
  /// shows the distance ruler, the enemy tag and both local defence markers, set to the defence the
  /// player has chosen.
  /// </summary>
  void OnCameraMovementComplete() {
    if (Battle.Instance.CurrentPhase == Battle.Phase.Planning) {
      DistanceRuler.gameObject.SetActive(true);
      DistanceRuler.Refresh();
      enemyShipTag.gameObject.SetActive(true);
      enemyShipTag.RefreshUI();
      
      Battle_Ship ship = Battle.Instance.LocalShip;
      ship.DefenseThirds[0].gameObject.SetActive(true);
      ship.DefenseThirds[1].gameObject.SetActive(true);
      ship.DefenseThirds[0].defense = Battle.Instance.LocalShip.NextDefence;
      ship.DefenseThirds[1].defense = Battle.Instance.LocalShip.NextDefence;
      ship.DefenseThirds[0].Refresh();
      ship.DefenseThirds[1].Refresh();
    }
  }
  
  /// <summary>
  /// Tears down the planning view. Emptying the queue keeps the next phase's message positions
  /// starting from zero. Each object is checked for null before it is hidden.
  /// </summary>
  void OnDisable() {
    queuedMessages.Clear();
    messagePrompt.SetActive(false);
    messagePromptLabel.gameObject.SetActive(false);
    
    if (DistanceRuler != null && DistanceRuler.gameObject != null) {
      DistanceRuler.gameObject.SetActive(false);
    }
    
    if (BattleUI.Instance != null && BattleUI.Instance.movementArea != null && BattleUI.Instance.movementArea.gameObject != null) {
      BattleUI.Instance.movementArea.gameObject.SetActive(false);
    }
    
    if (Battle.Instance != null && Battle.Instance.LocalShip != null) {
      foreach (Battle_DefenceThird third in Battle.Instance.LocalShip.DefenseThirds) {
        if (third != null && third.gameObject != null) {
          third.gameObject.SetActive(false);
        }
      }
      
      foreach (Battle_DefenceThird third in Battle.Instance.HostileShip.DefenseThirds) {
        if (third != null && third.gameObject != null) {
          third.gameObject.SetActive(false);
        }
      }
    }
  }
  
  /// <summary>
  /// Refreshes the round label, the estimated damage for each weapon against the enemy, and each
  /// defence's combined strength. It also points the local defence markers at the chosen defence.
  /// The toggle handlers and DelayedUpdate call it.
  /// </summary>
  public void RenderUI() {    
    Battle_Ship ship = Battle.Instance.LocalShip;
    
    roundIndicator.text = "Round " + Battle.Round;
		
    // The flags Battle.AttackDamage writes back are shared across the three calls and not read
    // here.
    int damageFlags = 0;
    float laserDamage = Battle.AttackDamage(Battle_Ship.Weapon.Laser, ship, Battle.Instance.HostileShip, ref damageFlags);
    float cannonDamage = Battle.AttackDamage(Battle_Ship.Weapon.Cannon, ship, Battle.Instance.HostileShip, ref damageFlags);
    float missileDamage = Battle.AttackDamage(Battle_Ship.Weapon.Missile, ship, Battle.Instance.HostileShip, ref damageFlags);
		// Estimates below 10 keep one decimal and larger ones are shown as whole numbers. For
		// example, 7.46 shows as "7.5" and 12.6 as "13".
		laserDamageEstimate.text = laserDamage < 10f ? laserDamage.ToString("0.0") : laserDamage.ToString("0");
		cannonDamageEstimate.text = cannonDamage < 10f ? cannonDamage.ToString("0.0") : cannonDamage.ToString("0");
		missileDamageEstimate.text = missileDamage < 10f ? missileDamage.ToString("0.0") : missileDamage.ToString("0");
 
    float shieldTotal = ship.ShieldStrength[0] + ship.ShieldStrength[1];
    // The two sections are summed and divided by twice the per-section maximum. For example, 150
    // and 50 with a maximum of 200 gives 200/400, shown as "50%".
    shieldDefense.text = (shieldTotal / ((ship.ShipData.Shield + ship.ShipData.ShieldBonus) * 2)).ToString("0%");
    
    float armorTotal = ship.ArmourStrength[0] + ship.ArmourStrength[1];
    armorDefense.text = (armorTotal / ((ship.ShipData.Armour + ship.ShipData.ArmourBonus) * 2)).ToString("0%");

    float pointTotal = ship.PointDefenseStrength[0] + ship.PointDefenseStrength[1];
    pointDefense.text = (pointTotal / ((ship.ShipData.PD + ship.ShipData.PointDefenseBonus) * 2)).ToString("0%");
    
    foreach (Battle_DefenceThird third in ship.DefenseThirds) {
      third.defense = ship.NextDefence;
    }
  }
  
  /// <summary>
  /// The handler acts only on selection, not deselection. It ignores a weapon the enemy's disruptor
  /// has disabled, so NextAttack never takes a disrupted weapon this way. The cannon and missile
  /// handlers follow the same rule.
  /// </summary>
  private void OnLaserSelect(GameObject obj, bool selected) {
    if (selected) {
      if (Battle.Instance.HostileShip.PerformsDisrupt && Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Laser) {
        return;
      }
      Battle.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Laser;
      RenderUI();
    }
  }
  
  private void OnCannonSelect(GameObject obj, bool selected) {
    if (selected) {
      if (Battle.Instance.HostileShip.PerformsDisrupt && Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Cannon) {
        return;
      }
      Battle.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Cannon;
      RenderUI();
    }
  }
  
  private void OnMissileSelect(GameObject obj, bool selected) {
    if (selected) {
      if (Battle.Instance.HostileShip.PerformsDisrupt && Battle.Instance.HostileShip.NextDisrupt == Battle_Ship.Weapon.Missile) {
        return;
      }      
      Battle.Instance.LocalShip.NextAttack = Battle_Ship.Weapon.Missile;
      RenderUI();
    }
  }
  
  /// <summary>
  /// Defence choices are never blocked. The chosen defence is stored on the local ship and shown on
  /// the markers.
  /// </summary>
  private void OnShieldSelect(GameObject obj, bool selected) {
    if (selected) {
      Battle.Instance.LocalShip.NextDefence = Battle_Ship.Defence.Shield;
      RenderUI();
    }
  }
  
  private void OnArmorSelect(GameObject obj, bool selected) {
    if (selected) {
      Battle.Instance.LocalShip.NextDefence = Battle_Ship.Defence.Armour;
      RenderUI();
    }
  }
  
  private void OnPointDefenceSelect(GameObject obj, bool selected) {
    if (selected) {
      Battle.Instance.LocalShip.NextDefence = Battle_Ship.Defence.PointDefense;      
      RenderUI();
    }
  }
  
  /// <summary>
  /// Sets the three weapon toggles to match the local ship's NextAttack, so the UI shows the weapon
  /// actually selected.
  /// </summary>
  void OnReloadPopupClosing() {
    Laser.value = Battle.Instance.LocalShip.NextAttack == Battle_Ship.Weapon.Laser;
    Cannon.value = Battle.Instance.LocalShip.NextAttack == Battle_Ship.Weapon.Cannon;
    Missile.value = Battle.Instance.LocalShip.NextAttack == Battle_Ship.Weapon.Missile;
  }
}
