// The facts of WarSpace's scenes and prefabs that only a scene holds (the code cannot tell them): which objects there
// are and where, which start inactive, what sits beside what, children found by name, layers, array sizes, the
// references set at run time, the prefabs, and the clicks the scene wires. Everything else the filler makes (Builder.cs).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builder sorts every line of these tables by its marks alone: a line with " &amp; " says what
/// goes beside a type, one with '=' is a spec, one with '&gt;' or '~' wires a click or an input,
/// and anything else declares an object, so names and values must not carry those marks. Static
/// fields initialise in the order they are written, so Abilities must stay above Menus and
/// TutorialPages above Tutorial; moved below, they would still be null when the LINQ over them runs
/// and the class's initialiser would throw.
/// </summary>
static class Scenes
{
	// Rules for every scene and prefab
	static readonly string[] Common = {
		"UIButton & BoxCollider Label:UILabel", "UIToggle & BoxCollider", "UIInput & BoxCollider",
		"ToggleExtender & UIToggle", "ToggleExtender.toggle=self",
		"ParticleSystem & AudioSource", "Battle_HyperspaceJump & AudioSource", "Battle_ArrivalAnimation & AudioSource",
		"Battle_AirstrikeController & AudioSource", "Battle_Disruptor & AudioSource BoxCollider", "Battle_Laser & BoxCollider LineRenderer",
		"Battle_Missile & BoxCollider", "Battle_CannonShell & BoxCollider", "Battle_DefenseSphere & MeshRenderer BoxCollider AudioSource",
		"Battle_MovementArea & MeshCollider", "Battle_Ship & BoxCollider MeshRenderer Battle_ShipAnimator", "Battle & AudioSource",
		// set by the code at run time
		"Battle.LocalShip=-", "Battle.HostileShip=-", "Battle.HostilePlayerFacebookTexture=-", "Battle.LocalPlayerFacebookTexture=-",
		"Battle_Camera.LocalShip=-", "Battle_Camera.HostileShip=-", "BattleUI_ShipHealthIndicator.owningShip=-",
		"Battle_ShipAnimator.me=-", "Battle_ShipAnimator.them=-", "Battle_ShipAnimator.localShip=-", "Battle_ShipAnimator.hostileShip=-",
		"Battle_ShipAnimator.inProgress=-", "Battle_AirstrikeController.Source=-", "Battle_AirstrikeController.Target=-",
		"Battle_AirstrikeController.laserObject=-", "Battle_Turret.Target=-", "Battle_Laser.Target=-", "Battle_Laser.parentShip=-",
		"Battle_Laser.parentDefense=-", "Battle_Missile.parentShip=-", "Battle_Missile.parentDefense=-", "Battle_CannonShell.parentShip=-",
		"Battle_CannonShell.parentDefense=-", "Battle_Disruptor.parentShip=-", "Battle_Disruptor.Target=-", "Battle_PointDefense.Target=-",
		"Battle_MovementArea.owningShip=-", "BattleUI_DistanceRuler.object1=-", "BattleUI_DistanceRuler.object2=-",
		"BattleUI_InProgress2.localShip=-", "BattleUI_InProgress2.hostileShip=-", "MenuUI_AchievementIcon.Popup=-",
		"TutorialUI_Page.src=-", "Config.FacebookProfilePicture=-", "MenuUI_ShipRankItem.facebookPicture=+on",
		// prefabs
		"Battle.AirstrikePrefab=prefab Battle_AirstrikeController", "Battle.MinorExplosions=[2] prefab Battle_SelfDestructor AudioSource",
		"Battle.MajorExplosion=prefab Battle_SelfDestructor AudioSource", "Tutorial.MinorExplosions=[2] prefab Battle_SelfDestructor AudioSource",
		"Tutorial.MajorExplosion=prefab Battle_SelfDestructor AudioSource", "Battle_ShipAnimator.DisruptorPrefab=prefab Battle_Disruptor",
		"Battle_ShipAnimator.TurretsSparkingPrefab=prefab Battle_SelfDestructor", "Battle_Turret.MissilePrefab=prefab Battle_Missile",
		"Battle_Turret.CannonPrefab=prefab Battle_CannonShell", "Battle_Turret.LaserShootEffect=prefab Battle_Laser",
		"Battle_Turret.CannonShootEffect=prefab Battle_SelfDestructor AudioSource", "Battle_Turret.MissileShootEffect=prefab Battle_SelfDestructor AudioSource",
		"Battle_AirstrikeController.MissilePrefab=prefab Battle_Missile", "Battle_AirstrikeController.CannonPrefab=prefab Battle_CannonShell",
		"Battle_AirstrikeController.CannonShootEffect=prefab Battle_SelfDestructor AudioSource", "Battle_AirstrikeController.LaserShootEffect=prefab Battle_Laser",
		"Battle_Missile.hitEffect=prefab Battle_SelfDestructor AudioSource", "Battle_Missile.penetrateEffect=prefab Battle_SelfDestructor AudioSource",
		"Battle_CannonShell.hitEffect=prefab Battle_SelfDestructor AudioSource", "Battle_CannonShell.penetrateEffect=prefab Battle_SelfDestructor AudioSource",
		"Battle_Laser.laserHitEffect=prefab ParticleSystem Battle_SelfDestructor", "Battle_Laser.penetrateEffect=prefab Battle_SelfDestructor AudioSource",
		"Battle_Disruptor.penetrateEffect=prefab Battle_SelfDestructor AudioSource", "BattleUI_Planning.regenPrefab=prefab Battle_SelfDestructor",
		"BattleUI_Planning.repairPrefab=prefab Battle_SelfDestructor", "BattleUI_Planning.scanPrefab=prefab Battle_SelfDestructor",
		"BattleUI_ScanPopup.scanPrefab=prefab Battle_SelfDestructor",
		"MenuUI_Stats_Achievements.AchievementPrefab=prefab MenuUI_AchievementIcon UISprite UIDragScrollView BoxCollider",
		"MenuUI_Stats_History.GameItemPrefab=prefab MenuUI_HistoricalGameItem UISprite", "MenuUI_Starleague.TableRowPrefab=prefab MenuUI_StarLeagueItem UISprite",
		"MenuUI_Stats_Leagues.TableRowPrefab=prefab MenuUI_LeagueRankItem UISprite", "MenuUI_Stats_Leagues.ShipRowPrefab=prefab MenuUI_ShipRankItem UISprite",
		"MenuUI_ToggleScrollView.TogglePrefab=prefab UIToggle UIDragScrollView",
		// values
		"Battle_SelfDestructor.Age=3", "Battle_Disruptor.Speed=600", "Battle_Laser.HitMask=Defense|Ship|ObstacleNebula|ObstacleAsteroid",
		"ClickBot.botMask=UI", "Battle_Arena.map8=+off", "Battle_MovementArea.obstacleInside=-",
	};

	// A ship: its two turrets (front and rear arcs), defence sphere and thirds, micro-jump and hyperspace jump children
	static string[] Ship(string p)
	{
		// Joins a path onto the ship's own path, keeping it bare for a prefab root: with p
		// "Ships/Local", "Turret0" becomes "Ships/Local/Turret0", and with p "" it stays
		// "Turret0". A bare name works in a prefab because Builder resolves paths from the root,
		// and PathOf gives a root's child just its name, so "/Turret1.TurretAzimuth" still
		// matches.
		System.Func<string, string> at = rel => p == "" ? rel : p + "/" + rel;
		// With p "" the first line names the root itself: At walks no parts and returns it, and
		// Declare leaves its active state alone. The four '-' children start inactive.
		// "DefenseThirds=[2]" has no spec after the count, so One looks up children named
		// DefenseThirds0 and DefenseThirds1, the names declared here. Both turrets' parentDefense
		// points at the sphere by path; Ref throws if no component of the field's type is there,
		// but every object line is declared before any filling, so the sphere exists in time.
		return new[] {
			p + ": Battle_Ship @Ship", at("Turret0") + ": Battle_Turret", at("Turret1") + ": Battle_Turret", "/" + at("Turret1") + ".TurretAzimuth=180",
			"-" + at("DefenseSphere") + ": Battle_DefenseSphere @Defense", "-" + at("DefenseThirds0") + ": Battle_DefenceThird @Defense",
			"-" + at("DefenseThirds1") + ": Battle_DefenceThird @Defense", "-" + at("MicroJump") + ": Battle_Microjump", "-" + at("hyperspaceJump") + ": Battle_HyperspaceJump",
			"Battle_Ship.DefenseThirds=[2]", "/" + at("Turret0") + ".parentDefense=/" + at("DefenseSphere"), "/" + at("Turret1") + ".parentDefense=/" + at("DefenseSphere"),
		};
	}

	// An NGUI screen root with its camera (NGUITools.FindCameraForLayer finds it for the UI layer)
	static readonly string[] Ui = { "UI: Camera UICamera @UI", "/UI:Camera.cullingMask=UI", "/UI:Camera.orthographic=true" };

	// A 3d camera for the ships and obstacles
	static readonly string[] Camera3d = { "Camera: Camera Battle_Camera 0,900,-1200", "/Camera:Camera.cullingMask=Default|Ship|Defense|ObstacleAsteroid|ObstacleGasCloud|ObstacleNebula" };

	// A popup: MenuUI_Popup, then the screen's class (a popup that waits its turn hides before its screen runs), inactive
	static IEnumerable<string> Popups(string parent, params string[] popups)
	{
		// Each entry must be "Name:Class"; an entry with no ':' makes Split(':')[1] throw. For
		// example ("UI/Menus/Popups", "Withdraw:MenuUI_WithdrawPopup") gives
		// "-UI/Menus/Popups/Withdraw: MenuUI_Popup MenuUI_WithdrawPopup". Declare adds the
		// components in word order, so MenuUI_Popup is queued and filled before the screen's
		// class.
		return popups.Select(p => "-" + parent + "/" + p.Split(':')[0] + ": MenuUI_Popup " + p.Split(':')[1]);
	}

	// Objects inside their containers under a parent, each also set in the class's field of its name
	static IEnumerable<string> Inside(string parent, string type, params string[] objects)
	{
		// Each object line is kept and paired with a spec that sets the type's field named after
		// the path's last part. For example "playersContainer/LeagueTable: UIGrid" under
		// "UI/Menus/Stats/leaguePage" also yields
		// "MenuUI_Stats_Leagues.LeagueTable=/UI/Menus/Stats/leaguePage/playersContainer/LeagueTable".
		// The spec is keyed by class, not by path, so in one scene it reaches every component of
		// that class.
		return objects.SelectMany(o => new[] { parent + "/" + o, type + "." + o.Split(':')[0].Split('/').Last() + "=/" + parent + "/" + o.Split(':')[0] });
	}

	// The in-progress read-out: each side's and the outcome's icon and labels, and the range, inside their containers
	static IEnumerable<string> InProgress(string p)
	{
		// Eleven objects: three per side (local, hostile, outcome), each inside its
		// "<side>Container", plus the range label and slider. With their eleven field specs and
		// the inactive root line that makes 23 lines. Because the specs are by class, the battle
		// and the tutorial each set them within their own scene build.
		return new[] { "-" + p + ": BattleUI_InProgress2" }.Concat(Inside(p, "BattleUI_InProgress2", new[] { "local", "hostile", "outcome" }.SelectMany(c => new[] {
			c + "Container/" + c + "Icon: UISprite", c + "Container/" + c + "Action: UILabel", c + "Container/" + c + "Type: UILabel" })
			.Concat(new[] { "rangeContainer/rangeLabel: UILabel", "rangeContainer/rangeSlider: UISlider" }).ToArray()));
	}

	/// <summary>
	/// Each name becomes "&lt;name&gt;Container" under UI/Menus/Ships/ShipView/Abilities, with a
	/// progress bar and four children whose names carry blanks; Declare takes the path up to the
	/// ':', so the blanks stay in the names.
	/// </summary>
	static readonly string[] Abilities = { "deepScans", "airstrikes", "defenseRegen", "microJumps", "disruptors", "repairBots", "defenseRegenPercent", "repairBotsPercent" };

	/// <summary>
	/// "MenuUI_Popup.home" puts new objects for MenuUI_Popup fields under Popups instead of under
	/// the field's owner. "+Camera UIViewport" for purchase3dCamera makes a child of that name
	/// under the ShipyardSlot popup; it is filled later from the queue, so the next line's path
	/// spec sets its cullingMask. "on" makes the three Ships children active, and "enabled=false"
	/// reaches Behaviour's property through Fill's property loop. The Password confirm input is an
	/// object line among the clicks; objects are all declared before Open wires any '~', so its Ref
	/// finds it.
	/// </summary>
	static readonly string[] Menus = new[] {
		"UI/Menus: MenuUI AudioSource", "UI/Menus/Sidebar: MenuUI_Sidebar", "UI/Menus/BottomBar: MenuUI_BottomBar",
		"-UI/Menus/Play: MenuUI_Play", "-UI/Menus/Play/MatchmakingWait: MenuUI_MatchmakingWait", "UI/Menus/Play/gameStartPage/Tutorial: MenuUI_TutorialPage",
		"UI/Menus/Play/gameStartPage/legacyButton: UIButton", "UI/Menus/Play/gameStartPage/starLeagueButton: UIButton",
		"MenuUI_Play.legacyButton=/UI/Menus/Play/gameStartPage/legacyButton", "MenuUI_Play.starLeagueButton=/UI/Menus/Play/gameStartPage/starLeagueButton",
		"-UI/Menus/Ships: MenuUI_Ships", "-UI/Menus/Ships/ShipSlots: MenuUI_ShipSlots", "-UI/Menus/Ships/ShipView: MenuUI_ShipInfo",
		"UI/Menus/Ships/ShipView/Defences: MenuUI_ShipUpgrades_Defences", "UI/Menus/Ships/ShipView/Abilities: MenuUI_ShipUpgrades_Abilities",
		"-UI/Menus/Ships/PurchaseView: MenuUI_PurchaseView", "-UI/Menus/Stats: MenuUI_Stats", "-UI/Menus/Stats/leaguePage: MenuUI_Stats_Leagues",
		"-UI/Menus/Stats/achievementsPage: MenuUI_Stats_Achievements", "-UI/Menus/Stats/historyPage: MenuUI_Stats_History",
		"-UI/Menus/Stats/starLeaguePage: MenuUI_Starleague", "-UI/Menus/Settings: MenuUI_Settings", "UI/Menus/Settings/Pictures: MenuUI_ToggleScrollView",
		"UI/Menus/Settings/Pictures/Grid: UIGrid", "-UI/Menus/Info: MenuUI_GameInformation", "UI/Menus/Guides: MenuUI_Guides",
		"-Play3d: MenuUI_Play3d MenuUI_HostileShipView @3d_NGUI", "-Ships3d: MenuUI_Ships3d @3d_NGUI", "-Purchase3d: MenuUI_Purchase3d @3d_NGUI",
		"UI/Menus/Popups/IncomingChallenge/shipViews: MenuUI_NovaLeagueChallenge @3d_NGUI", "?ClickBot: ClickBot",
		"UI/Menus/Popups/ConnectionLost: MenuUI_ConnectionLostPopup MenuUI_Popup", "UI/Menus/Popups/Version: MenuUI_Version MenuUI_Popup",
		"UI/Menus/Popups/LoggedInElsewhere: MenuUI_LoggedInElsewhere MenuUI_Popup", "MenuUI_Popup.home=/UI/Menus/Popups",
		"/UI/Menus/Popups/Version:MenuUI_Popup.OkButton=/UI/Menus/Popups/Version/button",
		// where the code finds children by name or type
		"MenuUI_ShipSlots.Slots=[3]", "MenuUI_Ships3d.Ships=[3] +MenuUI_HostileShipView on", "MenuUI_HostileShipView.enabled=false", "MenuUI_ShipSlots.ViewportsTl=[3]", "MenuUI_ShipSlots.ViewportsBr=[3]",
		"MenuUI_ShipSlots.configureView=/UI/Menus/Ships/ShipView", "MenuUI_Purchase3d.ShipMeshes=[15]", "MenuUI_Guides.Guides=[5]",
		"MenuUI_Stats_Leagues.classToggles=[6]", "MenuUI_Starleague.classToggles=[6]", "MenuUI_GameInformation.categoryToggles=[3]",
		"MenuUI_GameInformation.information=[3]", "MenuUI_PurchaseShipyardSlot.purchase3dCamera=+Camera UIViewport",
		"/UI/Menus/Popups/ShipyardSlot/purchase3dCamera:Camera.cullingMask=3d NGUI", "MenuUI_PurchaseView.eliteBundlePopup=+MenuUI_EliteShipBundle",
		"/UI/Menus/Popups/eliteBundlePopup:MenuUI_Popup.OkButton=/UI/Menus/Popups/eliteBundlePopup/purchaseButton",
		"MenuUI_BottomBar.ChallengePopup=/UI/Menus/Popups/Challenge", "MenuUI_BottomBar.getSalvagePopup=/UI/Menus/Popups/GetEonars", "MenuUI_Play.withdrawPopup=/UI/Menus/Popups/Withdraw",
		"MenuUI_ConnectionLostPopup.thisPopup=self", "MenuUI_Sidebar.PlayToggle=+ToggleExtender", "MenuUI_Sidebar.ShipsToggle=+ToggleExtender",
		"MenuUI_Sidebar.StatsToggle=+ToggleExtender", "MenuUI_Sidebar.SettingsToggle=+ToggleExtender", "MenuUI_Sidebar.InfoToggle=+ToggleExtender",
		"/UI/Menus/Popups/Challenge:MenuUI_Popup.CancelButton=/UI/Menus/Popups/Challenge/cancelButton",
		"/UI/Menus/Popups/RenamePlayer:MenuUI_Popup.CancelButton=/UI/Menus/Popups/RenamePlayer/cancel",
		"/UI/Menus/Popups/ShipyardSlot:MenuUI_Popup.CancelButton=/UI/Menus/Popups/ShipyardSlot/cancel",
		// the buttons those MenuUI_Popup fields take, made before it is filled (it comes before its screen)
		"UI/Menus/Popups/Challenge/cancelButton: UIButton", "UI/Menus/Popups/RenamePlayer/cancel: UIButton", "UI/Menus/Popups/ShipyardSlot/cancel: UIButton",
		"ClickBot.arena=-", "ClickBot.ExclusionList=/UI/Menus/Sidebar/logoutButton,/UI/Menus/Play/gameStartPage/Tutorial/startTutorialButton", "MenuUI_ShipSlots.PurchaseShipyardSlotPopup=/UI/Menus/Popups/ShipyardSlot",
		// the scene's clicks that open popups and call the matchmaking's AI button
		"UI/Menus/Play/gameStartPage/challenge>/UI/Menus/Popups/Challenge", "UI/Menus/Play/MatchmakingWait/aiBar/AI>/UI/Menus/Play/MatchmakingWait:OnAiClick",
		"UI/Menus/Ships/ShipView/rename>/UI/Menus/Popups/RenameShip", "UI/Menus/Settings/rename>/UI/Menus/Popups/RenamePlayer",
		"UI/Menus/Settings/password>/UI/Menus/Popups/Password", "UI/Menus/BottomBar/motd>/UI/Menus/BottomBar:SyncMotd", "UI/Menus/Popups/Password/confirm: UIInput",
		"/UI/Menus/Popups/Password/confirm~/UI/Menus/Popups/Password:MenuUI_Password.expectedPassword",
	}.Concat(Popups("UI/Menus/Popups", "GenericPrompt:MenuUI_GenericPrompt", "SmallGeneric:MenuUI_SmallGeneric", "GetEonars:MenuUI_PurchaseSalvage",
		"ShipyardSlot:MenuUI_PurchaseShipyardSlot", "RenameShip:MenuUI_RenameShip", "RenamePlayer:MenuUI_RenamePlayer", "Password:MenuUI_Password",
		"Challenge:MenuUI_ChallengePopup", "IncomingChallenge:MenuUI_IncomingChallengePopup", "Achievement:MenUI_AchievementPopup",
		"OldGame:MenuUI_OldGame", "Withdraw:MenuUI_WithdrawPopup"))
		// radio groups, the default AI difficulty, the guides' ids
		.Concat(new[] { "PlayToggle", "ShipsToggle", "StatsToggle", "SettingsToggle", "InfoToggle" }.Select(t => "/UI/Menus/Sidebar/" + t + ".group=1"))
		.Concat(new[] { "leagueToggle", "achievementsToggle", "historyToggle", "starLeagueToggle" }.Select(t => "/UI/Menus/Stats/" + t + ".group=3"))
		.Concat(new[] { "allTime", "week", "day" }.Select(t => "/UI/Menus/Stats/leaguePage/" + t + ".group=6"))
		.Concat(new[] { "playerPoints", "playerRating" }.Select(t => "/UI/Menus/Stats/leaguePage/" + t + ".group=11"))
		.Concat(new[] { "shipPoints", "shipRating" }.Select(t => "/UI/Menus/Stats/leaguePage/" + t + ".group=12"))
		.Concat(new[] { "easyAi", "mediumAi", "hardAi" }.Select(t => "/UI/Menus/Play/MatchmakingWait/" + t + ".group=4"))
		.Concat(Enumerable.Range(0, 3).Select(i => "/UI/Menus/Info/categoryToggles" + i + ".group=5"))
		.Concat(new[] { "/UI/Menus/Stats/starLeagueToggle.value=true", "/UI/Menus/Play/MatchmakingWait/mediumAi.value=true", "/UI/Menus/Info/categoryToggles0.value=true",
			"/UI/Menus/Stats/leaguePage/allTime.value=true" })
		.Concat(Enumerable.Range(1, 4).Select(i => "/UI/Menus/Guides/Guides" + i + ".GuidePageId=" + i))
		// the challenge popup's two halves, each with what the code shows in it; the name input's changes call OnInputChange
		.Concat(Inside("UI/Menus/Popups/Challenge", "MenuUI_ChallengePopup", "challengeBegin/opponentNameInput: UIInput", "challengeBegin/challengeButton: UIButton",
			"challengeWait/majorResult: UILabel", "challengeWait/minorResult: UILabel", "challengeWait/cancelWaitButton: UIButton"))
		.Concat(new[] { "MenuUI_ChallengePopup.cancelWaitLabel=/UI/Menus/Popups/Challenge/challengeWait/cancelWaitButton/Label",
			"/UI/Menus/Popups/Challenge/challengeBegin/opponentNameInput~/UI/Menus/Popups/Challenge:OnInputChange" })
		// the league tables inside the containers that the players and ships buttons show
		.Concat(Inside("UI/Menus/Stats/leaguePage", "MenuUI_Stats_Leagues", "playersContainer/LeagueTable: UIGrid", "shipsContainer/ShipsLeagueTable: UIGrid"))
		// the shipyard slots and the ability rows, whose children the code finds by name
		.Concat(Enumerable.Range(0, 3).SelectMany(i => new[] { ": UIButton", "/Button - Purchase Ship: UIButton", "/Button - Purchase Slot: UIButton",
			"/Label - Ship Name: UILabel", "/Icon - Slot State: UISprite", "/Icon - In Battle: UISprite", "/Select: UIToggle ToggleExtender",
			"/Progress: UIProgressBar", "/Progress/Label: UILabel", "/Select.group=2" }.Select(l => (l.StartsWith("/Select.") ? "/" : "") + "UI/Menus/Ships/ShipSlots/Slots" + i + l)))
		.Concat(Abilities.SelectMany(a => new[] { ": UIProgressBar", "/Label - Name: UILabel", "/Label - Upgrade Cost: UILabel", "/Button - Upgrade: UIButton",
			"/Sprite - Icon: UISprite" }.Select(l => "UI/Menus/Ships/ShipView/Abilities/" + a + "Container" + l)))
		.ToArray();

	/// <summary>
	/// The '!' obstacles are built as ordinary scene objects, each on its own layer, and made
	/// prefabs only after the whole table is filled; obstaclePrefabs refers to them by path. The
	/// "/path:BoxCollider.size" specs reach the collider's size property, and Value reads
	/// "300,100,300" as a Vector3. The popup home here sends new popups to /UI/Battle/Popups, so
	/// the path specs for the VersionMismatch and ScanPopup buttons name objects under it.
	/// </summary>
	static readonly string[] Battle = new[] {
		"Offline: Battle_Offline", "UI/Battle: BattleUI", "Battle: Battle", "Arena: Battle_Arena", "ArrivalAnimation: Battle_ArrivalAnimation",
		"-MovementArea: Battle_MovementArea", "-ClickBot: ClickBot", "-UI/Battle/Arrival: BattleUI_Arrival", "-UI/Battle/Arrival2: BattleUI_Arrival2",
		"-UI/Battle/Planning: BattleUI_Planning", "UI/Battle/Planning/Abilities: BattleUI_Abilities", "-UI/Battle/Planning/HostileTag: BattleUI_HostileTag",
		"!Obstacles/Asteroids: BoxCollider MeshRenderer @ObstacleAsteroid", "!Obstacles/GasCloud: BoxCollider MeshRenderer @ObstacleGasCloud",
		"!Obstacles/Nebula: BoxCollider MeshRenderer Battle_Nebula @ObstacleNebula", "Battle_Arena.obstaclePrefabs=/Obstacles/Asteroids,/Obstacles/GasCloud,/Obstacles/Nebula",
		"/Obstacles/Asteroids:BoxCollider.size=300,100,300", "/Obstacles/GasCloud:BoxCollider.size=300,100,300", "/Obstacles/Nebula:BoxCollider.size=300,100,300",
		"BattleUI.Camera2d=/UI", "BattleUI.withdrawPopup=/UI/Battle/Popups/Withdraw", "BattleUI.sfxToggle=+ToggleExtender", "BattleUI.musicToggle=+ToggleExtender",
		"BattleUI_ScanPopup.popup=self", "BattleUI_AirstrikePopup.popup=self", "BattleUI_DisruptorPopup.popup=self",
		"BattleUI_Planning.localPlayerPicture=+UITexture", "BattleUI_Planning.hostilePlayerPicture=+UITexture", "BattleUI_Arrival.localPlayerSprite=+UITexture",
		"BattleUI_Arrival.hostilePlayerSprite=+UITexture", "BattleUI_Arrival2.localPlayerSprite=+UITexture", "BattleUI_Arrival2.hostilePlayerSprite=+UITexture",
		"UISlider.foregroundWidget=+UISprite", "ClickBot.ExclusionList=/UI/Battle/withdrawButton", "MenuUI_Popup.home=/UI/Battle/Popups",
		"/UI/Battle/Popups/VersionMismatch:MenuUI_Popup.OkButton=/UI/Battle/Popups/VersionMismatch/button",
		"/UI/Battle/Popups/ScanPopup:MenuUI_Popup.OkButton=/UI/Battle/Popups/ScanPopup/okButton",
		"/UI/Battle/Popups/ScanPopup:MenuUI_Popup.CancelButton=/UI/Battle/Popups/ScanPopup/cancelButton",
		"UI/Battle/Popups/VersionMismatch/button: UIButton", "UI/Battle/Popups/ScanPopup/okButton: UIButton", "UI/Battle/Popups/ScanPopup/cancelButton: UIButton",
	}.Concat(Popups("UI/Battle/Popups", "Withdraw:BattleUI_WithdrawPopup", "ScanPopup:BattleUI_ScanPopup", "AirstrikePopup:BattleUI_AirstrikePopup",
		"DisruptorPopup:BattleUI_DisruptorPopup", "LoggedInElsewhere:MenuUI_LoggedInElsewhere", "ConnectionLostPopup:MenuUI_ConnectionLostPopup", "VersionMismatch:MenuUI_Version",
		"Asteroids:BattleUI_DisableablePopup", "GasCloud:BattleUI_DisableablePopup", "Nebula:BattleUI_DisableablePopup"))
		// the obstacles' popups, each with its "do not show again" toggle
		.Concat(new[] { "Asteroids:asteroidsPopup", "GasCloud:gasCloudPopup", "Nebula:nebulaPopup" }.SelectMany(p => new[] {
			"/UI/Battle/Popups/" + p.Split(':')[0] + ".StoredValue=" + p.Split(':')[0], "Battle_Arena." + p.Split(':')[1] + "=/UI/Battle/Popups/" + p.Split(':')[0] }))
		.Concat(new[] { "/UI/Battle/Popups/ConnectionLostPopup.thisPopup=self", "/UI/Battle/Popups/Withdraw/withdraw.group=6", "/UI/Battle/Popups/Withdraw/menus.group=6" })
		.Concat(new[] { "Laser", "Cannon", "Missile" }.Select(t => "/UI/Battle/Planning/" + t + ".group=7"))
		.Concat(new[] { "Shield", "Armor", "PointDefence" }.Select(t => "/UI/Battle/Planning/" + t + ".group=8"))
		.Concat(InProgress("UI/Battle/battleInProgress")).ToArray();

	/// <summary>
	/// The order here is the order of Tutorial.OrderedPages. Each name also makes a class name,
	/// e.g. "9b" gives TutorialUI_Page9b, and TypeOf throws "No type" for a name with no class.
	/// </summary>
	static readonly string[] TutorialPages = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "9b", "10", "11", "12", "End" };

	/// <summary>
	/// OrderedPages gets a comma list of fourteen paths, so Many resolves each with Ref, in this
	/// order. Pages 5 to 7 have their colliders disabled, so Game.Click answers that they take no
	/// touches. Ships/Hostile is declared twice: the last line finds the existing object and only
	/// sets its position, after its turrets and children are made, so they move with it.
	/// </summary>
	static readonly string[] Tutorial = new[] {
		"UI/Tutorial: Tutorial", "-MovementArea: Battle_MovementArea",
		"Tutorial.LocalShip=/Ships/Local", "Tutorial.HostileShip=/Ships/Hostile", "Tutorial.OrderedPages=" + string.Join(",", TutorialPages.Select(p => "/UI/Tutorial/Page" + p)),
		"/UI/Tutorial/InProgress.localShip=/Ships/Local", "/UI/Tutorial/InProgress.hostileShip=/Ships/Hostile", "/MovementArea.owningShip=/Ships/Local",
		"TutorialUI_Page9.animator=/Ships/Local", "TutorialUI_Page9b.camera3d=/Camera", "TutorialUI_Page9b.camera2d=/UI",
		"/UI/Tutorial/Page5:BoxCollider.enabled=false", "/UI/Tutorial/Page6:BoxCollider.enabled=false", "/UI/Tutorial/Page7:BoxCollider.enabled=false",
	}.Concat(TutorialPages.Select(p => "-UI/Tutorial/Page" + p + ": TutorialUI_Page TutorialUI_Page" + p + " BoxCollider"))
		.Concat(new[] { "laser", "cannon", "missile" }.Select(t => "/UI/Tutorial/Page5/" + t + ".group=9"))
		.Concat(new[] { "shield", "armour", "pointDefense" }.Select(t => "/UI/Tutorial/Page6/" + t + ".group=10"))
		.Concat(InProgress("UI/Tutorial/InProgress")).Concat(Ship("Ships/Local")).Concat(Ship("Ships/Hostile")).Concat(new[] { "Ships/Hostile: 0,0,900" }).ToArray();

	/// <summary>
	/// Game.Begin calls Register on every Start, so a later Start in the same process returns at
	/// once and keeps the scenes and prefabs already registered.
	/// </summary>
	static bool registered;

	/// <summary>Registers the scenes and the prefabs the code loads by path (once: they outlive FrameLoop.Reset).</summary>
	public static void Register()
	{
		if (registered) return;
		registered = true;
		// Only delegates are registered here; the scene's objects are built when the delegate is
		// called. Common comes first in each scene, then the NGUI root and, for battle and
		// tutorial, the 3d camera.
		Application.RegisterScene("menus", () => Builder.Scene(Common, Ui, Menus));
		Application.RegisterScene("battle_template", () => Builder.Scene(Common, Ui, Camera3d, Battle));
		Application.RegisterScene("tutorial", () => Builder.Scene(Common, Ui, Camera3d, Tutorial));
		// Fifteen ship prefabs, ship0 to ship14, plus upgraded ones for the first ten: 25 in all,
		// each a separate Builder over Common and Ship("").
		for (int i = 0; i < 15; i++)
		{
			// The "prefab" specs in Common are cached in Builder's static dictionary by class and
			// field, e.g. "Battle_Turret.MissilePrefab", or "Battle.MinorExplosions0" for array
			// elements, so every ship and scene shares one asset per key, built the first time any
			// Builder needs it.
			Resources.Register("Ships/ship" + i, Builder.Prefab("ship" + i, Common, Ship("")));
			if (i < 10) Resources.Register("Ships/ship" + i + "_up", Builder.Prefab("ship" + i + "_up", Common, Ship("")));
		}
	}

	/// <summary>The object that survives the scenes: the game's services.</summary>
	public static GameObject Services()
	{
		// A one-object scene: Services is the table's only top-level object, and
		// PurchaseViolation's new popup goes under it because these tables give no home, so
		// element 0 is Services. It is on the UI layer and also gets Common's rules, such as the
		// run-time FacebookProfilePicture left unset. Game.Begin builds it on both paths and takes
		// its Interop from it.
		return Builder.Scene(Common, new[] { "Services: Interop Config Purchaser @UI", "Purchaser.PurchaseViolation=+MenuUI_Popup" })[0];
	}
}
