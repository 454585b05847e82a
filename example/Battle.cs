/*
 * Sets up a two-against-two battle and drives it from typed lines. Build creates the manager, the
 * Knight, Cleric, Goblin and Ogre with their skills, and puts a button on every body and on every
 * player menu skill, collecting them in Buttons. Run steps Engine frames until BattleManager
 * reaches a state that needs a click, printing battleText whenever it changes. Click invokes the
 * listeners of a clickable button with the typed name. Main alternates Click and Run until the
 * battle is over or input ends, and all output goes to the TextWriter handed to Build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the battle as a scene would, runs the engine's frames, and turns each typed
/// line into a click on the button of that name.
/// </summary>
public class Battle
{
	/// <summary>
	/// Seconds of game time that each RunFrame call in Run advances.
	/// </summary>
	public const float FrameLength = 0.1f;
	/// <summary>
	/// Run stops in these states and runs frames in any other, such as Waiting; the strings must
	/// match what BattleManager and SkillPrefab write to currentState, and BattleOver is here so
	/// that Run returns once the battle ends.
	/// </summary>
	static readonly string[] ClickStates = { "SelectSkill", "Attack", "Support", "Revive", "BattleOver" };

	public BattleManager Manager;
	public Player Knight;
	public Player Cleric;
	public Enemy Goblin;
	public Enemy Ogre;
	/// <summary>
	/// Combatant bodies and player menu skills only; enemy skills get no button, so typing their
	/// names finds nothing.
	/// </summary>
	List<Button> Buttons = new List<Button>();
	TextWriter output;
	GameObject buffIcon;
	/// <summary>
	/// The battleText last printed, so ShowText prints only changes; because it starts empty, an
	/// empty battleText is never printed.
	/// </summary>
	string shownText = "";

	public static void Main()
	{
		Battle battle = Build(Console.Out);
		battle.Run();
		string line;

		// ReadLine returns null at end of input, which ends the loop even if the battle is still
		// running.
		while (battle.Manager.currentState != "BattleOver" && (line = Console.ReadLine()) != null)
		{
			battle.Click(line.Trim());
			battle.Run();
		}
	}

	public static Battle Build(TextWriter output)
	{
		// Clearing the scene first lets every test call Build again without objects from the
		// previous battle still taking frames.
		Engine.NewScene();
		Battle battle = new Battle();
		battle.output = output;
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Animator>();
		battle.Manager = new GameObject("Battle Manager").AddComponent<BattleManager>();
		battle.Manager.battleText = new GameObject("Battle Text").AddComponent<Text>();
		// Blank placeholder for the buff icon art: an object with a child Text for the turns left.
		battle.buffIcon = new GameObject("Buff Icon");
		GameObject turns = new GameObject("Turns");
		turns.AddComponent<Text>();
		turns.transform.SetParent(battle.buffIcon.transform);

		// Arguments are health, damage, crit chance, speed, mana regen and max mana, so the Knight
		// has 120 HP, 20 damage and 50 mana.
		battle.Knight = battle.AddPlayer("Knight", 120, 20, 10, 12, 20, 50);
		SkillPrefab powerStrike = battle.AddMenuSkill(battle.Knight, "Power Strike");
		powerStrike.isAttackSkill = true;
		powerStrike.DamageMultiplier = 2;
		powerStrike.CritChance = 10;
		powerStrike.CritDamageMultiplier = 2;
		powerStrike.ManaCost = 20;
		powerStrike.hasSelfDamage = true;
		powerStrike.selfDamagePercentage = 10;
		SkillPrefab defend = battle.AddMenuSkill(battle.Knight, "Defend");
		defend.isDefend = true;
		defend.buffDuration = 2;

		battle.Cleric = battle.AddPlayer("Cleric", 90, 10, 5, 10, 20, 60);
		SkillPrefab heal = battle.AddMenuSkill(battle.Cleric, "Heal");
		heal.isHeal = true;
		heal.HealPercent = 30;
		heal.ManaCost = 10;
		SkillPrefab battleCry = battle.AddMenuSkill(battle.Cleric, "Battle Cry");
		battleCry.isAttackBuff = true;
		battleCry.damageBuffPercent = 150;
		battleCry.buffDuration = 3;
		battleCry.ManaCost = 20;
		SkillPrefab revive = battle.AddMenuSkill(battle.Cleric, "Revive");
		revive.isRevive = true;
		revive.HealPercent = 50;
		revive.buffDuration = 3;
		revive.ManaCost = 20;

		battle.Goblin = battle.AddEnemy("Goblin", 80, 12, 5, 9);
		battle.AddEnemyAttack(battle.Goblin, 0, "Slash", 3, 1);
		// Goblin skills sit in group 0 in the order added: Slash is child 0 and Guard child 1,
		// which is how the tests pick them by index.
		battle.AddSkill(battle.Goblin.SkillSelectionGroups[0], "Guard", 1).isDefend = true;

		// The Ogre changes its skill group at half health.
		battle.Ogre = battle.AddEnemy("Ogre", 150, 18, 5, 6, 100, 50);
		// The two thresholds give the Ogre two skill groups: group 0 holds Guard then Club, and
		// group 1 holds Smash then Guard.
		battle.AddSkill(battle.Ogre.SkillSelectionGroups[0], "Guard", 2).isDefend = true;
		battle.AddEnemyAttack(battle.Ogre, 0, "Club", 2, 1);
		battle.AddEnemyAttack(battle.Ogre, 1, "Smash", 3, 1.5f);
		battle.AddSkill(battle.Ogre.SkillSelectionGroups[1], "Guard", 1).isDefend = true;
		return battle;
	}

	/// <summary>
	/// Every UI field gets its own fresh object, except the three buff images, which share the one
	/// buff icon. The player joins PlayerSide, and Attack is added here before any other menu
	/// skill, so it is always the menu's first child.
	/// </summary>
	Player AddPlayer(string name, float health, float damage, float critChance, float speed, float manaRegen, float maxMana)
	{
		GameObject body = Combatant(name);
		Player player = body.AddComponent<Player>();
		player.maxHealth = health;
		player.Damage = damage;
		player.CritChance = critChance;
		player.Speed = speed;
		player.minWaitTime = 100;
		player.manaRegen = manaRegen;
		player.maxMana = maxMana;
		player.healthText = new GameObject(name + " Health").AddComponent<Text>();
		player.manaText = new GameObject(name + " Mana").AddComponent<Text>();
		player.damageText = new GameObject(name + " Damage").AddComponent<Text>();
		player.HealthBar = Bar();
		player.ManaBar = Bar();
		player.WaitTimeBar = Bar();
		player.AttackBuffImage = buffIcon;
		player.AutoReviveBuffImage = buffIcon;
		player.DefendBuffImage = buffIcon;
		player.BuffIconsHolder = new GameObject(name + " Buffs");
		player.BattleManagerScript = Manager;
		player.SkillsGroup = new GameObject(name + " Skills");
		// An inactive SkillsGroup makes its skill buttons inactive in the hierarchy, so Click
		// ignores them until BattleManager opens the menu on this player's turn.
		player.SkillsGroup.SetActive(false);
		body.GetComponent<Button>().onClick.AddListener(player.checkState);
		Manager.PlayerSide.Add(body);
		SkillPrefab attack = AddMenuSkill(player, "Attack");
		attack.isRegularAttack = true;
		attack.DamageMultiplier = 1;
		attack.CritDamageMultiplier = 2;
		return player;
	}

	/// <summary>
	/// The thresholds go to StateThresholds and also set the number of skill groups. For example,
	/// the Goblin passes none and gets one group, while the Ogre passes 100 and 50 and gets two.
	/// </summary>
	Enemy AddEnemy(string name, float health, float damage, float critChance, float speed, params int[] thresholds)
	{
		GameObject body = Combatant(name);
		Enemy enemy = body.AddComponent<Enemy>();
		enemy.maxHealth = health;
		enemy.Damage = damage;
		enemy.CritChance = critChance;
		enemy.Speed = speed;
		enemy.minWaitTime = 100;
		enemy.enemyDamageText = new GameObject(name + " Damage").AddComponent<Text>();
		enemy.HealthBar = Bar();
		enemy.WaitTimeBar = Bar();
		enemy.AttackBuffImage = buffIcon;
		enemy.DefendBuffImage = buffIcon;
		enemy.BuffIconsHolder = new GameObject(name + " Buffs");
		enemy.BattleManagerScript = Manager;
		enemy.StateThresholds.AddRange(thresholds);

		// Math.Max keeps at least one group, so SkillSelectionGroups[0] exists for an enemy
		// without thresholds.
		for (int i = 0; i < Math.Max(1, thresholds.Length); i++)
		{
			enemy.SkillSelectionGroups.Add(new GameObject(name + " Skills " + i));
		}

		body.GetComponent<Button>().onClick.AddListener(enemy.checkState);
		Manager.EnemySide.Add(body);
		return enemy;
	}

	GameObject Combatant(string name)
	{
		GameObject body = new GameObject(name);
		body.AddComponent<Animator>();
		body.AddComponent<AudioSource>();
		// A Component's name is its GameObject's name, so Click finds this button by the
		// combatant's name.
		Buttons.Add(body.AddComponent<Button>());
		return body;
	}

	SkillPrefab AddSkill(GameObject group, string name, int priority)
	{
		GameObject slot = new GameObject(name);
		// Parenting makes the skill inherit the group's active state, and puts it in the child
		// order that Run lists as the menu.
		slot.transform.SetParent(group.transform);
		SkillPrefab skill = slot.AddComponent<SkillPrefab>();
		skill.Priority = priority;
		skill.BattleManagerScript = Manager;
		return skill;
	}

	/// <summary>
	/// A button in the player's skill menu that selects its skill.
	/// </summary>
	SkillPrefab AddMenuSkill(Player player, string name)
	{
		SkillPrefab skill = AddSkill(player.SkillsGroup, name, 0);
		// The button sits on the skill's own object, so it carries the skill's name for Click.
		Button button = skill.gameObject.AddComponent<Button>();
		button.onClick.AddListener(skill.SelectSkill);
		Buttons.Add(button);
		return skill;
	}

	void AddEnemyAttack(Enemy enemy, int group, string name, int priority, float damageMultiplier)
	{
		SkillPrefab skill = AddSkill(enemy.SkillSelectionGroups[group], name, priority);
		skill.isAttackSkill = true;
		skill.DamageMultiplier = damageMultiplier;
		skill.CritDamageMultiplier = 1.5f;
	}

	static Slider Bar()
	{
		// The GameObject constructor always adds a RectTransform, which is why fillRect below
		// finds one on the Fill child.
		Slider bar = new GameObject("Bar").AddComponent<Slider>();
		GameObject fill = new GameObject("Fill");
		fill.AddComponent<Image>();
		fill.transform.SetParent(bar.transform);
		bar.fillRect = fill.GetComponent<RectTransform>();
		return bar;
	}

	/// <summary>
	/// Runs frames until the battle waits for a click or is over, printing battleText whenever it
	/// changes and, when a player's turn opens, everyone's health and the open menu.
	/// </summary>
	public void Run()
	{
		bool framesRan = false;

		// If the state already waits for a click, no frame runs at all.
		while (!ClickStates.Contains(Manager.currentState))
		{
			Engine.RunFrame(FrameLength);
			framesRan = true;
			// Printing after every frame catches each message that lasts until a frame ends; a
			// text replaced within a single frame is never printed.
			ShowText();
		}

		// Covers text set directly by a click when no frame ran afterwards.
		ShowText();

		// framesRan keeps the status line from repeating when a click leaves the menu open without
		// running any frame, for example a click on an enemy before a skill is chosen.
		if (framesRan && Manager.currentState == "SelectSkill")
		{
			// Lists all four combatants, fallen ones included, because the sides in BattleManager
			// are not consulted here.
			IEnumerable<string> status = new[] { Knight, Cleric }.Select(p => string.Format("{0} {1}/{2} HP {3}/{4} MP", p.name, p.currentHealth, p.maxHealth, p.currentMana, p.maxMana))
				.Concat(new[] { Goblin, Ogre }.Select(e => string.Format("{0} {1}/{2} HP", e.name, e.currentHealth, e.maxHealth)));
			Transform menu = Manager.currentTurnPlayerScript.SkillsGroup.transform;
			IEnumerable<string> skills = Enumerable.Range(0, menu.childCount).Select(i => menu.GetChild(i).name);
			output.WriteLine("{0}'s turn. {1}. Skills: {2}", Manager.currentTurn.name, string.Join(", ", status), string.Join(", ", skills));
		}
	}

	void ShowText()
	{
		if (Manager.battleText.text != shownText)
		{
			shownText = Manager.battleText.text;
			output.WriteLine(shownText);
		}
	}

	/// <summary>
	/// Clicks the button of that name, as Unity does only where it is active and interactable.
	/// </summary>
	public void Click(string name)
	{
		// The match ignores case, so "goblin" finds the Goblin. Several buttons can share a name,
		// such as each player's Attack.
		List<Button> named = Buttons.FindAll(b => string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase));
		// Only the first active and interactable match is clicked, which picks the Attack in
		// whichever menu is open.
		Button button = named.Find(b => b.gameObject.activeInHierarchy && b.interactable);

		if (button != null)
		{
			button.onClick.Invoke();
		}
		else if (named.Count == 0)
		{
			// A name that exists but is not clickable right now is skipped without any message.
			output.WriteLine("There is no button named \"{0}\".", name);
		}
	}
}
