/*
 * Fills a ship details panel for the local player's selected ship each time the panel is enabled.
 * OnEnable looks up that ship and uses its hull index to choose a fixed title, a two-paragraph
 * description and a set of percentage bonus texts. It also shows only the bonus rows that apply to
 * that hull. It then starts ResetPosition, which waits until the end of the frame and then lays
 * out the grid again and returns the scroll view to its start. Nothing is kept between enables:
 * every value lives in the labels and rows assigned in the inspector.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuUI_ShipInfo : MonoBehaviour {
    
    /* Static instance properties */
    // none
    
    /* Instance inspector properties */
    public UILabel title;
    public UILabel description;
    
    /// <summary>
    /// Rows that hold each bonus label. OnEnable switches the five rows other than hull on or off
    /// for each ship. This component never toggles hullStrength, so the hull row keeps whatever
    /// active state the scene gives it.
    /// </summary>
    public GameObject hullStrength;
    public GameObject shieldStrength;
    public GameObject armourStrength;
    public GameObject pdStrength;
    public GameObject thrusterStrength;
    public GameObject engineStrength;
    
    /// <summary>
    /// Labels inside those rows that receive bonus text such as "+15%". A label whose row is hidden
    /// keeps its old text, which is never seen while the row stays hidden.
    /// </summary>
    public UILabel hull;
    public UILabel shield;
    public UILabel armour;
    public UILabel pd;
    public UILabel thruster;
    public UILabel engine;
    
    /// <summary>
    /// Used only by ResetPosition, to lay out the visible rows again and scroll back to the start
    /// after the content changes.
    /// </summary>
    public UIScrollView scrollView;
    public UIGrid grid;
    
    /* Static properties */
    // none
    
    /* Instance variables */
    // none
    
    /* Delegates, events */
    // none
    
    /* Constructors and singleton access */
    // none
    
    /* Wrappers to expose inspector properties */
    // none
    
    /* Unity lifecycle methods*/
    void OnEnable() {
        
        // Indexes the local player's ship list with the selected index. An empty slot holds null,
        // and in that case the panel returns early and keeps whatever it displayed on the last
        // enable.
        Ship ship = Player.Local.Ships[Player.Local.SelectedShipIndex];
        
        if (ship == null) {
            return;
        }
        
        // Each case covers one hull index from 0 to 14 and sets the title, the description and the
        // visibility of all five optional rows, so no row state carries over from a previously
        // shown ship. An index outside that range matches no case and leaves the panel as the last
        // enable set it.
        switch(ship.HullIndex) {
        case 0:
            title.text = "Ship Info: REX 599";
            // This first paragraph is shared by cases 0 to 4 and repeated in each of them, so
            // changing the maker text means editing all five copies.
            description.text = "Rijenx Engineering are manufacturers of reliable, robust starships that " +
                "perform admirably in most battles. However, they're not cutting edge technology and suffer slight performance loss " +
                "against other contempory starships.";
            
            // The += appends a second paragraph after a blank line ("\n\n"), so the description
            // reads as the maker paragraph followed by the model paragraph.
            description.text += "\n\nModel 599 was the first of their models to use duranium alloys throughout the hull structure, " +
                "giving it a respectable strength bonus.";
            
            // Only hull gets a bonus for this index, so every optional row is hidden and only
            // hull.text is written.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+13%";
            
            break;
        
        case 1:
            title.text = "Ship Info: REX 642";
            description.text = "Rijenx Engineering are manufacturers of reliable, robust starships that " +
                "perform admirably in most battles. However, they're not cutting edge technology and suffer slight performance loss " +
                "against other contempory starships.";
            description.text += "\n\nModel 642 is the recon version of the base REX 599 model, trading hull strength for " +
                "manoeverability.";
            
            // Compared with case 0, the hull bonus drops from +13% to +8%, and the engine and
            // thruster rows are shown at +15% each.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(true);
            engineStrength.SetActive(true);
            
            hull.text = "+8%";
            engine.text = "+15%";
            thruster.text = "+15%";
            break;
        
        case 2:
            title.text = "Ship Info: REX 68";
            description.text = "Rijenx Engineering are manufacturers of reliable, robust starships that " +
                "perform admirably in most battles. However, they're not cutting edge technology and suffer slight performance loss " +
                "against other contempory starships.";
            description.text += "\n\nModel 68 boasts a significantly upgraded shield system for countering lasers.";
            
            // Cases 2, 3 and 4 share one pattern: hull at +8% plus a single specialised row at
            // +15%. Here that row is shield.
            shieldStrength.SetActive(true);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+8%";
            shield.text = "+15%";
            
            break;
        
        case 3:
            title.text = "Ship Info: REX 9088";
            description.text = "Rijenx Engineering are manufacturers of reliable, robust starships that " +
                "perform admirably in most battles. However, they're not cutting edge technology and suffer slight performance loss " +
                "against other contempory starships.";
            description.text += "\n\nModel 9088 boasts a significantly strong armour for countering cannon attacks.";
            
            shieldStrength.SetActive(false);
            // Same pattern as case 2, with the armour row as the specialised one.
            armourStrength.SetActive(true);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+8%";
            armour.text = "+15%";
            
            break;
        
        case 4:
            title.text = "Ship Info: REX 185";
            description.text = "Rijenx Engineering are manufacturers of reliable, robust starships that " +
                "perform admirably in most battles. However, they're not cutting edge technology and suffer slight performance loss " +
                "against other contempory starships.";
            description.text += "\n\nModel 185 boasts larger point-defence ammo storage for countering missile attacks.";
            
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            // Same pattern again, with the point-defence row as the specialised one.
            pdStrength.SetActive(true);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+8%";
            pd.text = "+15%";
            
            break;
        
        case 5:
            title.text = "Ship Info: TDC Tranche 1";
            // Cases 5 to 9 share this second maker paragraph, again duplicated in each case.
            description.text = "Tachyon Defense Corporation, based on the Earth lunar shipyards, construct a variety of solid performing, " +
                "well rounded starships. These modern vessels are only accessible to the most well respected of Starship Captains.";
            description.text += "\n\nTranche 1 is the base model that provides hull strength bonuses.";
            
            // Hull-only bonus at +15%, so all optional rows are hidden.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+15%";
            
            break;
        
        case 6:
            title.text = "Ship Info: TDC Tranche 2";
            description.text = "Tachyon Defense Corporation, based on the Earth lunar shipyards, construct a variety of solid performing, " +
                "well rounded starships. These modern vessels are only accessible to the most well respected of Starship Captains.";
            description.text += "\n\nTranche 2 is an improvement over Tranche 1, providing additional hull strength and also boosted engine / thruster capabilities.";
            
            // Adds engine and thruster rows at +15% each on top of a +17% hull bonus.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(true);
            engineStrength.SetActive(true);
            
            hull.text = "+17%";
            engine.text = "+15%";
            thruster.text = "+15%";
            break;
        
        case 7:
            title.text = "Ship Info: TDC Tranche 4";
            description.text = "Tachyon Defense Corporation, based on the Earth lunar shipyards, construct a variety of solid performing, " +
                "well rounded starships. These modern vessels are only accessible to the most well respected of Starship Captains.";
            description.text += "\n\nTranche 4 is the straight-line advancement over Tranche 1, efficiencies in micro-construction allow for slightly more hull strength.";
            
            // Hull-only again, at +20%.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+20%";
            
            break;
        
        case 8:
            title.text = "Ship Info: TDC Tranche 6";
            description.text = "Tachyon Defense Corporation, based on the Earth lunar shipyards, construct a variety of solid performing, " +
                "well rounded starships. These modern vessels are only accessible to the most well respected of Starship Captains.";
            description.text += "\n\nTranche 6 provides defense boost across all systems, great for Captains that can anticipate attacks well.";
            
            // Shows the three defensive rows (shield, armour and point defence) at +10% each and
            // hides engine and thruster.
            shieldStrength.SetActive(true);
            armourStrength.SetActive(true);
            pdStrength.SetActive(true);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+13%";
            shield.text = "+10%";
            armour.text = "+10%";
            pd.text = "+10%";
            break;
        
        case 9:
            title.text = "Ship Info: TDC Tranche 9";
            description.text = "Tachyon Defense Corporation, based on the Earth lunar shipyards, construct a variety of solid performing, " +
                "well rounded starships. These modern vessels are only accessible to the most well respected of Starship Captains.";
            description.text += "\n\nTranche 9 is the top-of-the-range TDC model that boasts hull, defense and engine/thruster improvements.";
            
            shieldStrength.SetActive(false);
            shieldStrength.SetActive(true);
            // Ends with all five optional rows visible: +10% on each defensive row and +15% on
            // engine and thruster, plus a +20% hull bonus.
            armourStrength.SetActive(true);
            pdStrength.SetActive(true);
            thrusterStrength.SetActive(true);
            engineStrength.SetActive(true);
            
            hull.text = "+20%";
            shield.text = "+10%";
            armour.text = "+10%";
            pd.text = "+10%";
            engine.text = "+15%";
            thruster.text = "+15%";
            break;
        
        case 10:
            title.text = "Ship Info: IP 'Viper'";
            // Cases 10 to 14 share this third maker paragraph.
            description.text = "Itopia Planetia drive-yards in high Earth orbit produce the finest starships available in the galaxy. " +
                "These beauties are high performing and look great, but they come at a premium cost.";
            description.text += "\n\n'Viper' provides all round performance boosts with an emphasis on basic hull integrity.";
            
            // Every row is shown: hull at +20% and each other row at +15%.
            shieldStrength.SetActive(true);
            armourStrength.SetActive(true);
            pdStrength.SetActive(true);
            thrusterStrength.SetActive(true);
            engineStrength.SetActive(true);
            
            hull.text = "+20%";
            shield.text = "+15%";
            armour.text = "+15%";
            pd.text = "+15%";
            engine.text = "+15%";
            thruster.text = "+15%";
            break;
        
        case 11:
            title.text = "Ship Info: IP 'Cobra'";
            description.text = "Itopia Planetia drive-yards in high Earth orbit produce the finest starships available in the galaxy. " +
                "These beauties are high performing and look great, but they come at a premium cost.";
            description.text += "\n\n'Cobra' swaps a little basic hull strength for improved engine/thrusters and defensive systems.";
            
            // Same five rows as case 10, but with hull at +15% and every other row at +20%.
            shieldStrength.SetActive(true);
            armourStrength.SetActive(true);
            pdStrength.SetActive(true);
            thrusterStrength.SetActive(true);
            engineStrength.SetActive(true);
            
            hull.text = "+15%";
            shield.text = "+20%";
            armour.text = "+20%";
            pd.text = "+20%";
            engine.text = "+20%";
            thruster.text = "+20%";
            break;
        
        case 12:
            title.text = "Ship Info: IP 'Anaconda'";
            description.text = "Itopia Planetia drive-yards in high Earth orbit produce the finest starships available in the galaxy. " +
                "These beauties are high performing and look great, but they come at a premium cost.";
            description.text += "\n\n'Anaconda' is the sturdiest starship in the galaxy boasting superb hull strength bonuses.";
            
            // Hull-only at +30%, the largest hull value in this switch.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+30%";
            break;
        
        case 13:
            title.text = "Ship Info: IP 'Python'";
            description.text = "Itopia Planetia drive-yards in high Earth orbit produce the finest starships available in the galaxy. " +
                "These beauties are high performing and look great, but they come at a premium cost.";
            description.text += "\n\n'Python' is perfectly suited for Captains with an uncanny ability to predict incoming damage, with superb defensive system " +
                "bonuses.";
            
            // Defensive rows at +25% each over a +15% hull bonus, with engine and thruster hidden.
            shieldStrength.SetActive(true);
            armourStrength.SetActive(true);
            pdStrength.SetActive(true);
            thrusterStrength.SetActive(false);
            engineStrength.SetActive(false);
            
            hull.text = "+15%";
            shield.text = "+25%";
            armour.text = "+25%";
            pd.text = "+25%";
            
            break;
        
        case 14:
            title.text = "Ship Info: IP 'Mamba'";
            description.text = "Itopia Planetia drive-yards in high Earth orbit produce the finest starships available in the galaxy. " +
                "These beauties are high performing and look great, but they come at a premium cost.";
            description.text += "\n\n'Mamba' is the ultimate recon / attack combination with the best starship manoverability in the galaxy.";
            
            // Only engine and thruster rows are shown, at +35% each, with hull at +20%.
            shieldStrength.SetActive(false);
            armourStrength.SetActive(false);
            pdStrength.SetActive(false);
            thrusterStrength.SetActive(true);
            engineStrength.SetActive(true);
            
            hull.text = "+20%";
            engine.text = "+35%";
            thruster.text = "+35%";
            
            break;
        }
        
        // The coroutine is started by its name as a string, so renaming ResetPosition without
        // changing this string fails at run time rather than at compile time.
        StartCoroutine("ResetPosition");
    }
    
    /// <summary>
    /// Waits for the end of the frame so that the rows switched on or off above are already in
    /// their new state when the grid is told to lay them out.
    /// </summary>
    IEnumerator ResetPosition() {
        yield return new WaitForEndOfFrame();
        // Flags the grid to arrange its children again so the layout matches the rows now shown.
        // The scroll view is then moved back to its start, so it doesn't stay scrolled from a
        // previous, longer description.
        grid.repositionNow = true;
        scrollView.ResetPosition();
    }
    
    /* Public methods */
    // none
    
    /* Private Methods */
    // none
    
    /* Coroutines */
    // none
    
    /* Static methods */
    // none
    
    /* Event handling */
    // none
}
