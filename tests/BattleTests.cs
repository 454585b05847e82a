/*
 * Plays the battle from Build through its public clicks and checks the numbers and log text. xUnit
 * makes a new instance for each test, so the constructor builds a fresh battle writing to its own
 * log. Play runs to the first state needing a click, then alternates each click with a Run. The
 * helpers switch enemies off or set up the Knight's fall, so each test can reach the state it
 * checks.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the battle that the start builds, clicking as a player would. Stats are changed only
/// where a test needs certainty: a crit chance of 100 always crits, 0 never does.
/// </summary>
public class BattleTests
{
	/// <summary>
	/// Collects everything Battle prints, for the Contains, StartsWith and EndsWith checks.
	/// </summary>
	StringWriter log = new StringWriter();
	Battle battle;
	BattleManager manager;

	public BattleTests()
	{
		battle = Battle.Build(log);
		manager = battle.Manager;
		battle.Knight.CritChance = 0;
		battle.Cleric.CritChance = 0;
		battle.Goblin.CritChance = 0;
	}

	/// <summary>
	/// With no clicks, Play just runs frames until the first turn that waits for input.
	/// </summary>
	void Play(params string[] clicks)
	{
		battle.Run();

		foreach (string click in clicks)
		{
			battle.Click(click);
			battle.Run();
		}
	}

	/// <summary>
	/// Index follows the order Build added the skills: Goblin 0 is Slash and 1 is Guard; Ogre 0 is
	/// Guard and 1 is Club.
	/// </summary>
	SkillPrefab EnemySkill(Enemy enemy, int index)
	{
		return enemy.SkillSelectionGroups[0].transform.GetChild(index).GetComponent<SkillPrefab>();
	}

	/// <summary>
	/// The tests that call this expect only the two players to take turns.
	/// </summary>
	void EnemiesWait()
	{
		battle.Goblin.Speed = 0;
		battle.Ogre.Speed = 0;
	}

	/// <summary>
	/// Power Strike took 40 with this crit setting in SelfDamagingSkillHurtsTheAttacker, so it does
	/// not crit. Its self-damage of 12, 10% of the 120 max health, brings 5 HP down to zero or
	/// below.
	/// </summary>
	void KnightFallsByPowerStrike()
	{
		battle.Knight.CritChance = -10;
		battle.Knight.currentHealth = 5;
		Play("Power Strike", "Goblin");
	}

	[Fact]
	public void FirstFullBarTakesTheTurn()
	{
		Play();

		Assert.Equal("SelectSkill", manager.currentState);
		Assert.Same(battle.Knight.gameObject, manager.currentTurn);
		Assert.True(battle.Knight.SkillsGroup.activeInHierarchy);
		Assert.Equal(20, battle.Knight.currentMana);
		// Bars fill in proportion to Speed: the Cleric's 10 against the Knight's 12.
		Assert.Equal(battle.Knight.waitTimer * 10 / 12, battle.Cleric.waitTimer, 0.01);
		Assert.StartsWith("Knight's turn. Knight 120/120 HP 20/50 MP", log.ToString());
	}

	[Fact]
	public void EnemyAttackHitsOneLivingPlayer()
	{
		battle.Goblin.Speed = 15;
		EnemySkill(battle.Goblin, 1).Priority = 0;
		Play();

		// 210 is both players' full health. A loss of exactly 12 is one uncritted Goblin hit of 12
		// damage, with Guard at Priority 0 out of the draw.
		Assert.Equal(12, 210 - battle.Knight.currentHealth - battle.Cleric.currentHealth);
		Assert.Contains("Goblin hits", log.ToString());
	}

	[Fact]
	public void EnemyDefendHalvesHitsUntilItsNextTurn()
	{
		battle.Goblin.Speed = 0;
		battle.Ogre.Speed = 15;
		SkillPrefab guard = EnemySkill(battle.Ogre, 0);
		SkillPrefab club = EnemySkill(battle.Ogre, 1);
		club.Priority = 0;
		Play();
		Assert.True(battle.Ogre.Defending);
		Assert.Equal(1, battle.Ogre.BuffList[0].buffDuration);

		Play("Attack", "Ogre");
		// 150 less 10, which is half the Knight's 20 damage.
		Assert.Equal(140, battle.Ogre.currentHealth);

		club.Priority = 1;
		guard.Priority = 0;
		Play("Attack", "Ogre");
		// 5 is half the Cleric's 10 damage, so the guard still held for this hit. With Guard at 0
		// and Club at 1, the Ogre's next move attacks instead of renewing it.
		Assert.Equal(135, battle.Ogre.currentHealth);
		Assert.False(battle.Ogre.Defending);
		Assert.Empty(battle.Ogre.BuffList);
	}

	[Fact]
	public void MoveDrawsSkillsByPriority()
	{
		Play();
		// Move is called outside the frame loop, so currentTurn is set by hand as Update would set
		// it.
		manager.currentTurn = battle.Goblin.gameObject;

		for (int i = 0; i < 4000; i++)
		{
			battle.Goblin.Move();
		}

		// Slash has Priority 3 and Guard 1, so a quarter of the moves defend; a crit chance of 0
		// never crits.
		Assert.InRange(battle.Goblin.BuffList.Count, 900, 1100);
		Assert.False(battle.Knight.playerAnimator.GetBool("ShakeCritStart") || battle.Cleric.playerAnimator.GetBool("ShakeCritStart"));
	}

	[Fact]
	public void PlayerAttackHitsTheClickedEnemy()
	{
		battle.Knight.CritChance = 100;
		Play("Attack", "Goblin");

		// 80 less 20 times the Attack's CritDamageMultiplier of 2.
		Assert.Equal(40, battle.Goblin.currentHealth);
		Assert.Contains("KNIGHT CRITS GOBLIN FOR 40 DAMAGE!", log.ToString());
	}

	[Fact]
	public void ClickOnEnemyOutsideAttackDoesNothing()
	{
		// The body click arrives while the state is SelectSkill, so it does nothing.
		Play("Goblin");

		Assert.Equal(80, battle.Goblin.currentHealth);
		Assert.Equal("SelectSkill", manager.currentState);
	}

	[Fact]
	public void SelfDamagingSkillHurtsTheAttacker()
	{
		battle.Knight.CritChance = -10;
		Play("Power Strike", "Goblin");

		Assert.Equal(40, battle.Goblin.currentHealth);
		// 120 less 12, which is 10% of 120; mana 20 less the cost of 20 gives the 0 below.
		Assert.Equal(108, battle.Knight.currentHealth);
		Assert.Equal(0, battle.Knight.currentMana);
		Assert.Contains("Knight damages themselves for 10% of their HP!", log.ToString());
	}

	[Fact]
	public void DefendHalvesDamageUntilItRunsOut()
	{
		// Without the Cleric on PlayerSide, the Goblin's only target is the Knight.
		manager.PlayerSide.Remove(battle.Cleric.gameObject);
		battle.Ogre.Speed = 0;
		battle.Goblin.CritChance = 100;
		EnemySkill(battle.Goblin, 1).Priority = 0;

		Play("Defend");
		// A Goblin crit is 12 times 1.5, or 18, and Defend halves it to 9.
		Assert.Equal(111, battle.Knight.currentHealth);
		Assert.True(battle.Knight.Defending);
		Assert.Contains("GOBLIN CRITS KNIGHT FOR 9 DAMAGE!", log.ToString());

		Play("Attack", "Goblin");
		// A second halved hit of 9, so Defend's buffDuration of 2 covered two Goblin attacks
		// before its icon was removed.
		Assert.Equal(102, battle.Knight.currentHealth);
		Assert.False(battle.Knight.Defending);
		Assert.Equal(0, battle.Knight.BuffIconsHolder.transform.childCount);
	}

	[Fact]
	public void HealRaisesAnAllysHealth()
	{
		EnemiesWait();
		Play();
		battle.Knight.currentHealth = 50;
		// The Knight defends only to pass its turn to the Cleric. The heal is 30% of 120, giving
		// 50 plus 36 = 86, and costs 10 of the Cleric's 20 mana.
		Play("Defend", "Heal", "Knight");

		Assert.Equal(86, battle.Knight.currentHealth);
		Assert.Equal(10, battle.Cleric.currentMana);
		Assert.Contains("Cleric healed Knight for 30% of their HP!", log.ToString());
	}

	[Fact]
	public void HealIsCappedAndIgnoresTheDead()
	{
		EnemiesWait();
		Play();
		KnightFallsByPowerStrike();

		Play("Heal", "Knight");
		Assert.Equal(0, battle.Knight.currentHealth);
		// The heal on the fallen Knight is refused, so the state stays Support and the next click
		// can still pick a target.
		Assert.Equal("Support", manager.currentState);

		Play("Cleric");
		// The Cleric is already at full health, so the heal leaves 90.
		Assert.Equal(90, battle.Cleric.currentHealth);
		Assert.Contains("Cleric healed themselves for 30% of their HP!", log.ToString());
	}

	[Fact]
	public void AttackBuffRaisesDamageThenExtendsAndExpires()
	{
		EnemiesWait();
		Play("Defend", "Battle Cry", "Knight", "Attack", "Goblin");
		// 80 less 30, which is the Knight's 20 damage at 150%.
		Assert.Equal(50, battle.Goblin.currentHealth);
		Assert.Contains("Knight's damage was buffed!", log.ToString());

		Play("Battle Cry");
		// Clicking without Run leaves the message in battleText for the check below.
		battle.Click("Knight");
		// 3 turns, less the tick at the Knight's turn, plus 3 more.
		Assert.Equal(30, battle.Knight.Damage);
		Assert.Equal(5, battle.Knight.BuffList.Find(b => b.buffScript.isAttackBuff).buffDuration);
		Assert.Equal("Knight's attack buff duration was increased!", manager.battleText.text);

		for (int i = 0; i < 5; i++)
		{
			// Five ticks use up the 5-turn buff, bringing damage back to 20.
			battle.Knight.checkBuffs();
		}

		Assert.Equal(20, battle.Knight.Damage);
	}

	[Fact]
	public void ReviveBringsADeadAllyBack()
	{
		EnemiesWait();
		Play();
		KnightFallsByPowerStrike();
		Assert.Contains(battle.Knight.gameObject, manager.DeadPlayers);

		Play("Revive", "Knight");
		// Half of 120; Revive's cost of 20 empties the Cleric's mana.
		Assert.Equal(60, battle.Knight.currentHealth);
		Assert.Equal(0, battle.Cleric.currentMana);
		Assert.Contains(battle.Knight.gameObject, manager.PlayerSide);
		Assert.DoesNotContain(battle.Knight.gameObject, manager.DeadPlayers);
		Assert.Contains("Knight is revived for 50% of their HP!", log.ToString());
	}

	[Fact]
	public void ReviveOnALivingAllyGivesThenExtendsAutoRevive()
	{
		EnemiesWait();
		Play("Defend", "Revive");
		battle.Click("Knight");
		Assert.Equal(3, battle.Knight.BuffList.Find(b => b.buffScript.isRevive).buffDuration);
		Assert.Equal(0, battle.Cleric.currentMana);
		Assert.Equal("Knight gets an auto-revive!", manager.battleText.text);

		Play("Defend", "Revive");
		battle.Click("Knight");
		// 3, less the tick at the Knight's turn, plus 3 more.
		Assert.Equal(5, battle.Knight.BuffList.Find(b => b.buffScript.isRevive).buffDuration);
		Assert.Equal("Auto-revive duration is increased!", manager.battleText.text);
	}

	[Fact]
	public void AutoReviveSavesAFallingPlayer()
	{
		EnemiesWait();
		Play("Defend", "Revive", "Knight");
		KnightFallsByPowerStrike();

		// The auto-revive catches the fall at 50% of 120 and is used up.
		Assert.Equal(60, battle.Knight.currentHealth);
		Assert.Contains(battle.Knight.gameObject, manager.PlayerSide);
		Assert.DoesNotContain(battle.Knight.gameObject, manager.DeadPlayers);
		Assert.DoesNotContain(battle.Knight.BuffList, b => b.buffScript.isRevive);
		Assert.Contains("Knight is revived for 50% of their HP!", log.ToString());
	}

	[Fact]
	public void LastEnemyDeathEndsTheBattle()
	{
		manager.EnemySide.Remove(battle.Ogre.gameObject);
		Play();
		battle.Goblin.currentHealth = 10;
		// With the Ogre removed, the Goblin at 10 HP falls to one 20-damage Attack and is the last
		// enemy.
		Play("Attack", "Goblin");

		Assert.Equal("BattleOver", manager.currentState);
		Assert.Empty(manager.EnemySide);
		Assert.False(battle.Goblin.enemyButton.interactable);
		Assert.True(battle.Goblin.enemyAnimator.GetBool("Death"));
		// Removing carriage returns lets the newline check pass wherever WriteLine writes CRLF.
		Assert.EndsWith("The players win!\n", log.ToString().Replace("\r", ""));
	}

	[Fact]
	public void LastPlayerDeathEndsTheBattle()
	{
		manager.PlayerSide.Remove(battle.Cleric.gameObject);
		// Set before the first frame, so one 12-damage Slash from the Goblin, which is faster at
		// 15, fells the lone Knight.
		battle.Knight.maxHealth = 10;
		battle.Goblin.Speed = 15;
		EnemySkill(battle.Goblin, 1).Priority = 0;
		Play();

		Assert.Equal("BattleOver", manager.currentState);
		Assert.Contains(battle.Knight.gameObject, manager.DeadPlayers);
		Assert.Contains("The enemies win!", log.ToString());
	}

	[Fact]
	public void EnemyPhaseChangesAtHalfHealth()
	{
		EnemiesWait();
		Play();
		Assert.Equal("Club", battle.Ogre.SkillsList[1].name);

		battle.Ogre.currentHealth = 95;
		// The Knight's 20 damage takes the Ogre from 95 to 75, which is half of 150.
		Play("Attack", "Ogre");

		Assert.Equal("Smash", battle.Ogre.SkillsList[0].name);
		Assert.True(battle.Ogre.enemyAnimator.GetBool("Phase2"));
	}

	[Fact]
	public void RecordsAndSlotsOrderByTurnsAndNumber()
	{
		List<BuffList> buffs = new List<BuffList> { new BuffList(null, 3, null, null), new BuffList(null, 1, null, null) };
		List<BuffListEnemy> enemyBuffs = new List<BuffListEnemy> { new BuffListEnemy("Defend", 2, null, null), new BuffListEnemy("Defend", 1, null, null) };
		List<EnemySkillSelection> slots = new List<EnemySkillSelection> { new EnemySkillSelection(null, 4, 4), new EnemySkillSelection(null, 1, 3) };
		buffs.Sort();
		enemyBuffs.Sort();
		slots.Sort();

		Assert.Equal(1, buffs[0].buffDuration);
		Assert.Equal(1, enemyBuffs[0].buffDuration);
		Assert.Equal(1, slots[0].lowestNumberSelection);
		// A record compares greater than null, so nulls sort first.
		Assert.Equal(1, buffs[0].CompareTo(null));
		Assert.Equal(1, enemyBuffs[0].CompareTo(null));
		Assert.Equal(1, slots[0].CompareTo(null));
	}
}
