/*
 * Runs one enemy in a turn-based battle shared with BattleManager. A speed-scaled wait timer says
 * when it may act, StartTurnPrep ticks its buffs and picks its skill group by health, and Move
 * draws a skill by weighted chance, then attacks a random party member or defends. Player attacks
 * on it arrive through checkState, which reacts only while the manager's state is "Attack". Each
 * action first sets the manager's state to "Standby" and plays out in a coroutine that waits
 * before the turn is ended.
 */
using System; 
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine; 
using UnityEngine.UI;

public class Enemy : MonoBehaviour
{
	[Header("Stats")]
	public float currentHealth;
	public float maxHealth;
	public float Speed;
	public float Damage;
	public float CritChance;
	/// <summary>
	/// Progress toward the next turn, raised by Time.deltaTime times Speed; a turn is due once it
	/// reaches currentWaitTime.
	/// </summary>
	public float waitTimer;
	public float minWaitTime;
	public float currentWaitTime;
	public GameObject SkillsGroup;

	[Header("UI")]
	public Slider HealthBar;
	public Slider WaitTimeBar;
	public Text enemyDamageText;
	public GameObject AttackBuffImage;
	public GameObject DefendBuffImage;
	public GameObject BuffIconsHolder;
	public Button enemyButton;
	public AudioClip hitSound;
	public AudioClip critSound;
	public AudioClip blockSound;
	public AudioSource soundPlayer;
	public Animator enemyAnimator;
	public Animator cameraAnimator;
	
	[Header("Skills")]
	public List<SkillPrefab> SkillsList = new List<SkillPrefab>();
	/// <summary>
	/// The children of each entry carry the SkillPrefab components for one health phase; entry i
	/// pairs with StateThresholds[i].
	/// </summary>
	public List<GameObject> SkillSelectionGroups = new List<GameObject>();
	/// <summary>
	/// Scratch list that Move builds and clears on every draw.
	/// </summary>
	public List<EnemySkillSelection> SkillSelectionList = new List<EnemySkillSelection>();
	/// <summary>
	/// Health percentages; at or below the value at index i, checkPhase loads
	/// SkillSelectionGroups[i].
	/// </summary>
	public List<int> StateThresholds = new List<int>();

	[Header("Other")]
	public BattleManager BattleManagerScript;
	public List<BuffListEnemy> BuffList = new List<BuffListEnemy>();
	/// <summary>
	/// Scratch list for expired buffs, emptied at the end of checkBuffs.
	/// </summary>
	public List<BuffListEnemy> BuffsToRemove = new List<BuffListEnemy>();
	/// <summary>
	/// While true, incoming damage is halved; defendComputation sets it and the end of the Defend
	/// buff clears it.
	/// </summary>
	public bool Defending;
	string currentState;

    void Start()
    {
        currentHealth = maxHealth;
		HealthBar.maxValue = maxHealth;
		HealthBar.value = currentHealth;
		
		waitTimer = 0;
		// The bar's maximum and the trigger threshold start equal, so a full bar means a turn is
		// due.
		WaitTimeBar.maxValue = minWaitTime;
		currentWaitTime = minWaitTime;
		WaitTimeBar.value = waitTimer;

		enemyButton = GetComponent<Button>();
		soundPlayer = GetComponent<AudioSource>();
		enemyAnimator = GetComponent<Animator>();
		cameraAnimator = GameObject.FindWithTag("MainCamera").GetComponent<Animator>();

		// Starts with phase-one skills; checkPhase may replace them at the first turn start.
		for (int i = 0; i < SkillSelectionGroups[0].transform.childCount; i++)
		{
			SkillPrefab Skill = SkillSelectionGroups[0].transform.GetChild(i).GetComponent<SkillPrefab>();
			SkillsList.Add(Skill);
		}
    }

    void Update()
    {
    	
    }

	/// <summary>
	/// Adds this frame's progress and reports whether a turn is due. It does not reset, so it keeps
	/// returning true until ResetWaitTimer. With Speed 2 and currentWaitTime 10 a turn comes after
	/// about five seconds.
	/// </summary>
	public bool UpdateWaitTimer()
	{
		waitTimer += Time.deltaTime * Speed;
		WaitTimeBar.value = waitTimer;
		
		if (waitTimer >= currentWaitTime)
		{
			// waitTimer can overshoot, so the bar is pinned at full and recoloured to mark a ready
			// turn.
			WaitTimeBar.value = currentWaitTime;
			WaitTimeBar.fillRect.GetComponent<Image>().color = new Color32(193, 122, 255, 255);
			return true;
		}

		return false;
	}

	public void ResetWaitTimer()
	{
		waitTimer = 0;
		WaitTimeBar.value = 0;
		WaitTimeBar.fillRect.GetComponent<Image>().color = new Color32(255, 234, 0, 255);
	}

	public void StartTurnPrep(AudioClip startTurnSound)
	{
		soundPlayer.clip = startTurnSound;
		soundPlayer.PlayOneShot(startTurnSound);
		enemyAnimator.SetTrigger("StartTurn");
		// Buffs tick before the phase check, so a Defend from the last turn drops off as this turn
		// starts.
		checkBuffs();
		checkPhase();
	}

	/// <summary>
	/// Counts every buff down one turn, both its stored duration and the number in its icon label,
	/// which is parsed back from the text. Expired buffs are collected first and removed in a
	/// second loop, since removing from BuffList inside its own foreach would throw.
	/// </summary>
	public void checkBuffs()
	{
		foreach (BuffListEnemy buffListEnemy in BuffList)
		{
			buffListEnemy.buffDuration--;
			int tempDuration = int.Parse(buffListEnemy.buffText.text) - 1;
			buffListEnemy.buffText.text = tempDuration.ToString();

			if (buffListEnemy.buffDuration <= 0)
			{
				BuffsToRemove.Add(buffListEnemy);
			}
		}

		foreach (BuffListEnemy buffHasEnded in BuffsToRemove)
		{
			if (buffHasEnded.buffName == "Defend")
			{
				Defending = false;
			}

			Destroy(buffHasEnded.buffIcon);
			BuffList.Remove(buffHasEnded);
		}

		BuffsToRemove.Clear();
	}

	/// <summary>
	/// Drops every buff at once, undoing Defend; the list is emptied after the loop for the same
	/// iteration reason as in checkBuffs.
	/// </summary>
	public void ClearBuffs()
	{
		foreach (BuffListEnemy buffListEnemy in BuffList)
		{
			if (buffListEnemy.buffName == "Defend")
			{
				Defending = false;
			}

			Destroy(buffListEnemy.buffIcon);
		}

		BuffList.Clear();
	}

	/// <summary>
	/// Compares health as a percent with each threshold in order and, for every threshold it is at
	/// or under that has a matching group, reloads SkillsList from that group, so the last match
	/// wins. With thresholds 100 and 50 at 40 of 100 health, group 0 loads, then group 1 replaces
	/// it and sets Phase2.
	/// </summary>
	public void checkPhase()
	{
		int counter = 0;
		foreach (int state in StateThresholds)
		{
			if ((currentHealth/maxHealth)*100 <= state && (SkillSelectionGroups.Count - 1) >= counter)
			{
				SkillsList.Clear();
				for (int i = 0; i < SkillSelectionGroups[counter].transform.childCount; i++)
				{
					SkillPrefab Skill = SkillSelectionGroups[counter].transform.GetChild(i).GetComponent<SkillPrefab>();
					SkillsList.Add(Skill);
				}

				// Only the second group turns on the Phase2 animation; any other match turns it
				// off.
				if (counter == 1)
				{
					enemyAnimator.SetBool("Phase2", true);
				}
				else
				{
					enemyAnimator.SetBool("Phase2", false);
				}
			}
			counter++;
		}
	}

	/// <summary>
	/// Gives each skill a block of consecutive numbers as wide as its Priority, then draws one
	/// number. With priorities 3 and 1 the blocks are 1-3 and 4, so the first skill is chosen three
	/// times in four.
	/// </summary>
	public void Move()
	{
		int skillPriorityCount = 1;
		foreach (SkillPrefab Skill in SkillsList)
		{
			SkillSelectionList.Add(new EnemySkillSelection(Skill, skillPriorityCount, skillPriorityCount + Skill.Priority - 1));
			skillPriorityCount += Skill.Priority;
		}

		// The upper bound is exclusive for integers, so this draws 1..skillPriorityCount - 1, the
		// numbers the ranges cover. Only when every Priority is 0 does it fall through to the first
		// skill.
		int randomMoveNumber = UnityEngine.Random.Range(1, skillPriorityCount);
		bool moveFound = false;

		// A skill with Priority 0 gets a block whose high end is below its low end, so it never
		// matches.
		foreach (EnemySkillSelection Skill in SkillSelectionList)
		{
			if (randomMoveNumber >= Skill.lowestNumberSelection && randomMoveNumber <= Skill.highestNumberSelection)
			{
				moveFound = true;
				PerformMove(Skill.skillScript);
			}
		}

		if (!moveFound)
		{
			PerformMove(SkillsList[0]);
		}

		SkillSelectionList.Clear();
	}

	public void PerformMove(SkillPrefab currentSkill)
	{
		// A skill with none of the attack, regular attack or defend flags does nothing here.
		if (currentSkill.isAttackSkill || currentSkill.isRegularAttack)
		{
			Attack(currentSkill);
		}
		else if (currentSkill.isDefend)
		{
			Defend();
		}
	}

	public void Attack(SkillPrefab currentSkill)
	{
		List<GameObject> Party = BattleManagerScript.PlayerSide;
		int partySize = Party.Count;
		// The integer upper bound is exclusive, so every index in the party list can be chosen.
		int target = UnityEngine.Random.Range(0, partySize);
		Party[target].GetComponent<Player>().takeDamage(this, currentSkill);
	}

	public void Defend()
	{
		// Standby is set before the coroutine starts, so the state checks in checkState stop
		// matching during the wait.
		BattleManagerScript.currentState = "Standby";
		StartCoroutine(defendComputation());
	}

	IEnumerator defendComputation()
	{
		Defending = true;
		soundPlayer.clip = blockSound;
		soundPlayer.PlayOneShot(blockSound);
		GameObject NewDefendBuffImage = Instantiate(DefendBuffImage, transform.position, transform.rotation, BuffIconsHolder.transform);
		NewDefendBuffImage.GetComponentInChildren<Text>().text = "1";
		// A duration of 1 makes the buff expire at this enemy's next StartTurnPrep, so damage
		// stays halved until then.
		BuffList.Add(new BuffListEnemy("Defend", 1, NewDefendBuffImage, NewDefendBuffImage.GetComponentInChildren<Text>()));
		BattleManagerScript.battleText.text = string.Format("{0} defends!", name);
		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	public void checkState()
	{
		currentState = BattleManagerScript.currentState;

		// takeDamage moves the state to "Standby", so a second call cannot start another hit.
		if (currentState == "Attack")
		{
			BattleManagerScript.CloseAllUI();
			takeDamage(BattleManagerScript.currentTurnPlayerScript, BattleManagerScript.currentSkill);
		}
	}

	void takeDamage(Player playerScript, SkillPrefab attackScript)
	{
		BattleManagerScript.currentState = "Standby";
		StartCoroutine(damageComputation(playerScript, attackScript));
	}

	IEnumerator damageComputation(Player playerScript, SkillPrefab attackScript)
	{
		// For Damage 20, multiplier 1.5, crit multiplier 2 and Defending, the hit goes 30, then
		// 60, then 30.
		float damageTaken = playerScript.Damage * attackScript.DamageMultiplier;
		float CritChance = playerScript.CritChance + attackScript.CritChance;
		int CritRandomizer = UnityEngine.Random.Range(0, 100);
		bool isCrit = false;

		// Range(0,100) gives 0..99 and the test is <, so a chance of 0 never crits and 100 always
		// does.
		if (CritRandomizer < CritChance)
		{
			damageTaken = damageTaken * attackScript.CritDamageMultiplier;
			isCrit = true;
		}

		if (Defending)
		{
			damageTaken /= 2;
		}

		// Flooring comes after halving, so a 15 hit halved to 7.5 shows and subtracts 7.
		damageTaken = Mathf.Floor(damageTaken);
		enemyDamageText.text = damageTaken.ToString();

		if (isCrit)
		{
			soundPlayer.clip = hitSound;
			soundPlayer.PlayOneShot(hitSound);
			enemyAnimator.SetTrigger("ShakeCritStart");
			yield return new WaitForSeconds(0.7f);

			soundPlayer.clip = critSound;
			soundPlayer.PlayOneShot(critSound);
			enemyAnimator.SetTrigger("ShakeHorizontalCrit");
			cameraAnimator.SetTrigger("CameraShake");
		}
		else
		{
			soundPlayer.clip = hitSound;
			soundPlayer.PlayOneShot(hitSound);
			enemyAnimator.SetTrigger("ShakeHorizontal");
		}

		if (isCrit)
		{			
			BattleManagerScript.battleText.text = string.Format("{0} crits {1} for {2} damage!", BattleManagerScript.currentTurn.name, name, damageTaken).ToUpper();
		}
		else
		{
			BattleManagerScript.battleText.text = string.Format("{0} hits {1} for {2} damage!", BattleManagerScript.currentTurn.name, name, damageTaken);
		}
		
		currentHealth -= damageTaken;

		if (currentHealth < 0)
		{
			currentHealth = 0;
		}

		HealthBar.value = currentHealth;

		// The attacking player pays the skill's mana cost here, when the hit resolves.
		playerScript.currentMana -= attackScript.ManaCost;
		playerScript.ManaBar.value = playerScript.currentMana;
		playerScript.manaText.text = string.Format("{0}/{1}", playerScript.currentMana, playerScript.maxMana);

		// Rechecking right after health drops switches the skill group and animation without
		// waiting for this enemy's turn.
		checkPhase();
		yield return new WaitForSeconds(1);
		
		// A self-damage skill hands the turn end to the player's selfDamage, which calls EndTurn
		// itself; otherwise the turn ends here.
		if (attackScript.hasSelfDamage)
		{
			playerScript.selfDamage(attackScript);
		}
		else
		{
			BattleManagerScript.EndTurn();
		}
	}

	public void Death()
	{
		// Disables the button, removes buff icons and empties the wait bar.
		enemyButton.interactable = false;
		ClearBuffs();
		ResetWaitTimer();
		enemyAnimator.SetTrigger("Death");
	}
}

/// <summary>
/// One skill's inclusive range of draw numbers for Move; compares by the range's low end.
/// </summary>
public class EnemySkillSelection : IComparable<EnemySkillSelection>
{
	public SkillPrefab skillScript;
	public int lowestNumberSelection;
	public int highestNumberSelection;

	public EnemySkillSelection(SkillPrefab newSkillScript, int newLowestNumberSelection, int newHighestNumberSelection)
	{
		skillScript = newSkillScript;
		lowestNumberSelection = newLowestNumberSelection;
		highestNumberSelection = newHighestNumberSelection;
	}

	public int CompareTo(EnemySkillSelection other)
	{
		if (other == null)
		{
			return 1;
		}

		return (lowestNumberSelection) - (other.lowestNumberSelection);
	}
}
