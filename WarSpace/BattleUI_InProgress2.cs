using System.Collections;
using UnityEngine;

/// <summary>
/// Displays battle actions: disrupts, airstrikes, and attacks.
/// </summary>
public class BattleUI_InProgress2 : MonoBehaviour
{
    /// <summary>
    /// Outcome categories for one hit, decided by Blocked from the damage actually applied.
    /// </summary>
    public enum BlockedResult
    {
        Full,
        Reduced,
        Exposed,
        Obstructed,
        Blocked,
    }

    public GameObject firstStrikeIndicator;

    public GameObject localContainer;
    public UISprite localIcon;
    public UILabel localAction;
    public UILabel localType;

    public GameObject hostileContainer;
    public UISprite hostileIcon;
    public UILabel hostileAction;
    public UILabel hostileType;

    public GameObject outcomeContainer;
    public UISprite outcomeIcon;
    public UILabel outcomeAction;
    public UILabel outcomeType;

    public GameObject rangeContainer;
    public UILabel rangeLabel;
    public UISlider rangeSlider;

    public Battle_Ship localShip;
    public Battle_Ship hostileShip;

	// Stores how long this UI object is alive
	private float aliveTime;

    /// <summary>
    /// Reset UI elements to their initial, off-screen locations.
    /// </summary>
    private void Reset()
    {
        // Tweens are stopped first so that a running MoveFrom or ScaleTo cannot overwrite the
        // scale and position set below.
        iTween.Stop(localContainer);
        iTween.Stop(hostileContainer);
        iTween.Stop(outcomeContainer);

        localContainer.transform.localScale = hostileContainer.transform.localScale = outcomeContainer.transform.localScale = Vector3.one;
        // The ±225 offsets put local below and hostile above, which the ±100 thresholds in
        // PopupContainer and CloseContainer use to pick a direction. outcomeContainer keeps its
        // own position.
        localContainer.transform.localPosition = new Vector3(0f, -225f, 0f);
        hostileContainer.transform.localPosition = new Vector3(0f, 225f, 0f);

        firstStrikeIndicator.SetActive(false);

        localContainer.SetActive(false);
        hostileContainer.SetActive(false);
        outcomeContainer.SetActive(false);
    }

    /// <summary>
    /// Popup one of the containers to the center of the screen.
    /// </summary>
    /// <param name="container"></param>
    private void PopupContainer(GameObject container)
    {
        container.transform.localScale = Vector3.one;

        // Determine where this widget is coming from
        var x = 720f * NGUITools.FindCameraForLayer(gameObject.layer).aspect * 0.5f;
        if (container.transform.localPosition.y < -100)
        {
            iTween.MoveFrom(container, iTween.Hash("islocal", true, "position", new Vector3(-x, container.transform.localPosition.y, 0f), "time", 0.5f));
        }
        else if (container.transform.localPosition.y > 100)
        {
            iTween.MoveFrom(container, iTween.Hash("islocal", true, "position", new Vector3(x, container.transform.localPosition.y, 0f), "time", 0.5f));
        }
        else
        {
            iTween.ScaleFrom(container, new Vector3(0.01f, 0.01f, 1), 0.5f);
        }

        container.gameObject.SetActive(true);
    }

	/// <summary>
	/// Closes the container.
	/// </summary>
	/// <param name="container">Container.</param>
	private void CloseContainer ( GameObject container ) {

		container.transform.localScale = Vector3.one;

		// Determine where this widget is coming from
		var x = 720f * NGUITools.FindCameraForLayer( gameObject.layer ).aspect;
		if ( container.transform.localPosition.y < -100 ) {
			iTween.MoveTo( container, iTween.Hash( "islocal", true, "position", new Vector3( x, container.transform.localPosition.y, 0f ), "time", 0.5f ) );
		} else if ( container.transform.localPosition.y > 100 ) {
			iTween.MoveTo( container, iTween.Hash( "islocal", true, "position", new Vector3( -x, container.transform.localPosition.y, 0f ), "time", 0.5f ) );
		} else {
			iTween.ScaleTo( container, new Vector3( 0.01f, 0.01f, 1 ), 0.5f );
		}

		container.gameObject.SetActive( true );

	}

    private void OnEnable()
    {
        Reset();

        // Popup the range indicators
        rangeContainer.transform.localPosition = new Vector3(0f, 0f, 0f);
        // The range display slides in from -240 to the centre. ShipAttack later moves it back out
        // to -240.
        iTween.MoveFrom(rangeContainer, iTween.Hash("islocal", true, "position", new Vector3(-240f, rangeContainer.transform.localPosition.y, 0f), "time", 0.5f));

		// Set alive time to 0
		aliveTime = 0.0f;
    }

    private void Update()
    {
        // Update UI ranges
        var diff = localShip.transform.position - hostileShip.transform.position;
        rangeLabel.text = diff.magnitude.ToString("0") + "m";
        // Fills as the ships close: 0 m gives 1, 1500 m gives 0.5 and 3000 m gives 0.
        rangeSlider.value = 1 - diff.magnitude / 3000f;
        if (rangeSlider.value > 1f)
        {
            rangeSlider.value = 1f;
        }

		// Change alive time
		aliveTime += Time.deltaTime;

    }

    /// <summary>
    /// Display fire at will results.
    /// </summary>
    public void Airstrike(Battle_Ship ship, float value, float percent)
    {
        Reset();

        // StopCoroutine by name only stops coroutines started by name, so all three are started as
        // strings. Stopping every one keeps a single display sequence running at a time.
        StopCoroutine("DisruptorCoRoutine");
        StopCoroutine("ShipAttackCoroutine");
        StopCoroutine("AirstrikeCoRoutine");
        StartCoroutine("AirstrikeCoRoutine", new object[] { ship, value, percent });
    }

    /// <summary>
    /// Display attack & defend results.
    /// </summary>
    public void ShipAttack(Battle_Ship ship, float value, float percent)
    {
        Reset();

		// The range display moves back out 3 seconds after this object was enabled. If that time
		// has passed, it moves with no delay. An iTween component still attached means it is
		// mid-animation and is left alone.
		var moveTargetToScreenDelay = 3.0f - aliveTime;

		// If the range container is not animating
		if ( rangeContainer.GetComponent<iTween>() == null ) {	
			// If the move target back in delay is in the past
			if ( moveTargetToScreenDelay <= 0.0f ) {
				// Move it to the screen immediately
				moveTargetToScreenDelay = 0.0f;
			}
			// Animate the range display into position
			iTween.MoveTo( rangeContainer, iTween.Hash("islocal", true, "position", new Vector3(-240f, rangeContainer.transform.localPosition.y, 0f), "time", 0.5f, "delay", moveTargetToScreenDelay));
		}

        StopCoroutine("DisruptorCoRoutine");
        StopCoroutine("ShipAttackCoroutine");
        StopCoroutine("AirstrikeCoRoutine");
        StartCoroutine("ShipAttackCoroutine", new object[] { ship, value, percent });
    }

    /// <summary>
    /// Display disrupt.
    /// </summary>
    public void Disruptor(Battle_Ship ship)
    {
        Reset();

        StopCoroutine("DisruptorCoRoutine");
        StopCoroutine("ShipAttackCoroutine");
        StopCoroutine("AirstrikeCoRoutine");
        StartCoroutine("DisruptorCoRoutine", ship);
    }

    /// <summary>
    /// Convert an attack to its text equivalent.
    /// </summary>
    private string AttackToString(Battle_Ship.Weapon attack)
    {
        // Any weapon other than Laser or Cannon maps to Missiles; the other converters fall
        // through the same way.
        return
            attack == Battle_Ship.Weapon.Laser ? "Lasers" :
            attack == Battle_Ship.Weapon.Cannon ? "Cannons" :
            "Missiles";
    }

    /// <summary>
    /// Convert an attack to its ui sprite equivalent.
    /// </summary>
    private string AttackToSpritename(Battle_Ship.Weapon attack)
    {
        return
            attack == Battle_Ship.Weapon.Laser ? "laser_icon" :
            attack == Battle_Ship.Weapon.Cannon ? "cannon_icon" :
            "missile_icon";
    }

    /// <summary>
    /// Convert a defense to its text equivalent.
    /// </summary>
    private string DefenseToString(Battle_Ship.Defence defense)
    {
        return
            defense == Battle_Ship.Defence.Shield ? "Shields" :
            defense == Battle_Ship.Defence.Armour ? "Armour" :
            "Point Defence";
    }

    /// <summary>
    /// Convert a defense to its ui sprite equivalent.
    /// </summary>
    private string DefenseToSpritename(Battle_Ship.Defence defense)
    {
        return
            defense == Battle_Ship.Defence.Shield ? "impact" :
            defense == Battle_Ship.Defence.Armour ? "kinetic_icon" :
            "pointdefence";
    }

    /// <summary>
    /// Returns whether or not an attack was blocked.
    /// </summary>
    private BlockedResult Blocked(Battle_Ship attacker, Battle_Ship defender, bool airstrike, float damage)
    {
        // The weapon must be the same one the damage was applied with, so airstrikes read
        // NextAirstrike and attacks read NextAttack.
        Battle_Ship.Weapon atk = airstrike ? attacker.NextAirstrike : attacker.NextAttack;
        // If there was no damage it was completely blocked
        if (damage == 0f)
        {
            return BlockedResult.Blocked;
        }
        // Figure out how much damage this round did
        float dmg = 0f;
		var modifiedFlags = 0;
        if (airstrike)
        {
            // Airstrike damage is not simulated. It is taken as a quarter of all weapon values,
            // e.g. (20 + 10 + 10) * 0.25 = 10. Because AttackDamage is skipped, modifiedFlags
            // stays 0 and an airstrike never reports Obstructed.
            dmg = (attacker.ShipData.Laser + attacker.ShipData.Cannon + attacker.ShipData.Missile) * 0.25f;
        }
        else
        {
            dmg = Battle.AttackDamage(atk, attacker, defender, ref modifiedFlags);
        }
        // If the damage result in the sim is greater than what we applied, then we were blocked
        if ((atk == Battle_Ship.Weapon.Laser && defender.NextDefence == Battle_Ship.Defence.Shield) ||
            (atk == Battle_Ship.Weapon.Cannon && defender.NextDefence == Battle_Ship.Defence.Armour) ||
            (atk == Battle_Ship.Weapon.Missile && defender.NextDefence == Battle_Ship.Defence.PointDefense))
        {
            if (damage < dmg * 0.95f)
            {
                return BlockedResult.Reduced;
            }
            else
            {
                return BlockedResult.Exposed;
            }
        }

        // IF we were obstructed
        if ((modifiedFlags & (int)Battle.DamageFlags.Obstructed) != 0)
        {
            return BlockedResult.Obstructed;
        }
        return BlockedResult.Full;
    }

    /// <summary>
    /// Coroutine for enemy disruption.
    /// </summary>
    private IEnumerator DisruptorCoRoutine(object var)
    {
        // Ships are compared by reference; anything that is not localShip is shown as the hostile
        // side.
        var ship = (Battle_Ship)var;
        Battle_Ship attacker;

        // If the ship defintion matches, set local info
        if (ship == localShip)
        {
            attacker = localShip;

            localAction.text = "We disrupt their:";
            localIcon.spriteName = AttackToSpritename(attacker.NextDisrupt);
            localType.text = AttackToString(attacker.NextDisrupt);

            PopupContainer(localContainer);
        }
        else // Otherwise, set hostile info
        {
            attacker = hostileShip;

            hostileAction.text = "They disrupt our:";
            hostileIcon.spriteName = AttackToSpritename(attacker.NextDisrupt);
            hostileType.text = AttackToString(attacker.NextDisrupt);

            PopupContainer(hostileContainer);
        }

        // Containers are not closed here; they stay up until the next Reset hides them.
        yield return new WaitForSeconds(3f);
    }

    /// <summary>
    /// Coroutine for fire at will.
    /// </summary>
    private IEnumerator AirstrikeCoRoutine(object var)
    {
        // Parameters arrive packed by Airstrike as { ship, value, percent }, so the order must
        // match.
        var param = (object[])var;
        var ship = (Battle_Ship)param[0];
        var value = (float)param[1];
        Battle_Ship attacker;
        Battle_Ship defender;

        // If the ship defintion matches, set local info
        if (ship == localShip)
        {
            attacker = localShip;
            defender = hostileShip;

            // First show the attack action
            localAction.text = "Friendly Airstrike:";
            localIcon.spriteName = AttackToSpritename(attacker.NextAirstrike);
            localType.text = AttackToString(attacker.NextAirstrike);

            PopupContainer(localContainer);

            yield return new WaitForSeconds(1.5f);

            // Now show the defense action
            hostileAction.text = "They defend with:";
            hostileIcon.spriteName = DefenseToSpritename(defender.NextDefence);
            hostileType.text = DefenseToString(defender.NextDefence);

            PopupContainer(hostileContainer);
        }
        else // Otherwise, set hostile info
        {
            attacker = hostileShip;
            defender = localShip;

            // First show the attack action
            hostileAction.text = "Hostile Airstrike:";
            hostileIcon.spriteName = AttackToSpritename(attacker.NextAirstrike);
            hostileType.text = AttackToString(attacker.NextAirstrike);

            PopupContainer(hostileContainer);

            yield return new WaitForSeconds(1.5f);

            // Now show the defense action
            localAction.text = "You defend with:";
            localIcon.spriteName = DefenseToSpritename(defender.NextDefence);
            localType.text = DefenseToString(defender.NextDefence);

            // Move it into view
            PopupContainer(localContainer);
        }

        // Sleep
        yield return new WaitForSeconds(3f);

        // Setup the outcome & action
        var result = Blocked(attacker, defender, true, value);
        // Full and Exposed both show full red damage. Every other result falls through to the
        // Reduced branch: zero or less shows "No Damage", and anything else shows the amber
        // small-damage icon.
        switch (result)
        {
            case BlockedResult.Full:
                outcomeType.text = "Damage: " + value.ToString("0.0");
                outcomeIcon.spriteName = "Damage";
                outcomeIcon.color = new Color(1f, 0f, 0f);
                break;

            case BlockedResult.Exposed:
                outcomeType.text = "Damage: " + value.ToString("0.0");
                outcomeIcon.spriteName = "Damage";
                outcomeIcon.color = new Color(1f, 0f, 0f);
                break;

            default:
            case BlockedResult.Reduced:
                if (value <= 0f)
                {
                    outcomeType.text = "No Damage";
                    outcomeIcon.spriteName = "Cross";
                    outcomeIcon.color = new Color(1f, 0f, 0f);
                }
                else
                {
                    outcomeType.text = "Damage: " + value.ToString("0.0");
                    outcomeIcon.spriteName = "DamageSmall";
                    outcomeIcon.color = new Color(1f, 0.8f, 0f);
                }
                break;
        }

        // Labels read "Hull Exposed", "Reduced by Defense" and "Blocked by Defense"; Full and
        // Obstructed show the bare enum name.
        if (result == BlockedResult.Exposed)
        {
            outcomeAction.text = "Hull " + result.ToString();
        }
        else if (result == BlockedResult.Reduced)
        {
            outcomeAction.text = result + " by Defense";
        }
        else if (result == BlockedResult.Blocked)
        {
            outcomeAction.text = result + " by Defense";
        }
        else
        {
            outcomeAction.text = result.ToString();
        }

        // Popup the outcome into view
        PopupContainer(outcomeContainer);

        // Sleep some more
        yield return new WaitForSeconds(3f);

        // Close everything
        CloseContainer(hostileContainer);
        CloseContainer(localContainer);
        CloseContainer(outcomeContainer);
    }

    /// <summary>
    /// Coroutine for ship attack.
    /// </summary>
    private IEnumerator ShipAttackCoroutine(object var)
    {
        var param = (object[])var;
        var ship = (Battle_Ship)param[0];
        var value = (float)param[1];
        Battle_Ship attacker;
        Battle_Ship defender;

        // If the ship defintion matches, set local info
        if (ship == localShip)
        {
            attacker = localShip;
            defender = hostileShip;

            // Wait for the setup
            if (Battle.Instance != null && Battle.firstStrikeBonus)
            {
                firstStrikeIndicator.transform.localScale = Vector3.one;
                firstStrikeIndicator.SetActive(true);

                iTween.ScaleFrom(firstStrikeIndicator, new Vector3(0.01f, 0.01f, 1), 0.5f);
                yield return new WaitForSeconds(2.5f);

                iTween.ScaleTo(firstStrikeIndicator, new Vector3(0.01f, 0.01f, 1), 0.5f);
                yield return new WaitForSeconds(0.5f);

                firstStrikeIndicator.SetActive(false);
            }

            // First show the attack action
            localAction.text = "You attack with:";
            localIcon.spriteName = AttackToSpritename(attacker.NextAttack);
            localType.text = AttackToString(attacker.NextAttack);

            PopupContainer(localContainer);

            yield return new WaitForSeconds(1.5f);

            var defenseToDisplay = defender.NextDefence;
            // Anything under 0.01 counts as zero damage. The displayed defence is then swapped for
            // the counter to the local ship's NextAttack, so the panel shows the defence that
            // blocked it.
            if (value < 0.01f)
            {
                Debug.Log("HACKHACK");
                // value is zero only if the attack was blocked
                defenseToDisplay = Battle.Instance.LocalShip.NextAttack == Battle_Ship.Weapon.Laser
                    ? Battle_Ship.Defence.Shield
                    : Battle.Instance.LocalShip.NextAttack == Battle_Ship.Weapon.Cannon ? Battle_Ship.Defence.Armour : Battle_Ship.Defence.PointDefense;
            }

            // Now show the defense action
            hostileAction.text = "They defend with:"; ;
            hostileIcon.spriteName = DefenseToSpritename(defenseToDisplay);
            hostileType.text = DefenseToString(defenseToDisplay);

            PopupContainer(hostileContainer);
        }
        else // Otherwise, set hostile info
        {
            attacker = hostileShip;
            defender = localShip;

            // First show the attack action
            hostileAction.text = "They attack with:";
            hostileIcon.spriteName = AttackToSpritename(attacker.NextAttack);
            hostileType.text = AttackToString(attacker.NextAttack);

            PopupContainer(hostileContainer);

            yield return new WaitForSeconds(1.5f);

            // Now show the defense action
            localAction.text = "You defend with:";
            localIcon.spriteName = DefenseToSpritename(defender.NextDefence);
            localType.text = DefenseToString(defender.NextDefence);

            PopupContainer(localContainer);
        }

        yield return new WaitForSeconds(3f);

        // Setup the outcome & action
        Debug.Log("sollafen: Before calling blocked function");
        var result = Blocked(attacker, defender, false, value);
        Debug.Log("sollafen: Blocked function returned " + result);
        switch (result)
        {
            case BlockedResult.Full:
                outcomeType.text = "Damage: " + value.ToString("0.0");
                outcomeIcon.spriteName = "Damage";
                outcomeIcon.color = new Color(1f, 0f, 0f);
                break;

            case BlockedResult.Exposed:
                outcomeType.text = "Damage: " + value.ToString("0.0");
                outcomeIcon.spriteName = "Damage";
                outcomeIcon.color = new Color(1f, 0f, 0f);
                break;

            default:
            case BlockedResult.Reduced:
                if (value <= 0f)
                {
                    outcomeType.text = "No Damage";
                    outcomeIcon.spriteName = "Cross";
                    outcomeIcon.color = new Color(1f, 0f, 0f);
                }
                else
                {
                    outcomeType.text = "Damage: " + value.ToString("0.0");
                    outcomeIcon.spriteName = "DamageSmall";
                    outcomeIcon.color = new Color(1f, 0.8f, 0f);
                }
                break;
        }

        if (result == BlockedResult.Exposed)
        {
            outcomeAction.text = "Hull " + result.ToString();
        }
        else if (result == BlockedResult.Reduced)
        {
            outcomeAction.text = result + " by Defense";
        }
        else if (result == BlockedResult.Blocked)
        {
            outcomeAction.text = result + " by Defense";
        }
        else
        {
            outcomeAction.text = result.ToString();
        }

        Debug.Log("sollafen: Round result calculated");

        // Popup the outcome into view
        PopupContainer(outcomeContainer);

        // Sleep some more
        yield return new WaitForSeconds(3f);

        // Close everything
        CloseContainer(hostileContainer);
        CloseContainer(localContainer);
        CloseContainer(outcomeContainer);
    }
}
