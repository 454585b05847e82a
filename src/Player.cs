/*
 * Keeps the state of each party member and the timed buffs on it, and resolves the actions aimed
 * at it. BuffList records one buff together with the skill that made it, so expiry can undo that
 * skill's effect. Player tracks health, mana and a speed-scaled wait timer; StartTurnPrep ticks
 * buffs and then regenerates mana, and checkState routes the manager's "Support" or "Revive" state
 * into healing, attack buffs or revives. Enemy hits arrive through takeDamage. Each action sets
 * the manager to "Standby", runs a coroutine that updates health, mana, text and sound, and ends
 * the turn after a one-second wait.
 */
using System; 
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine; 
using UnityEngine.UI;

/// <summary>
/// One timed buff on a player: the skill that granted it, turns left, its icon and the icon's count
/// text; compares by turns left.
/// </summary>
public class BuffList : IComparable<BuffList>
{
	public SkillPrefab buffScript;
	public int buffDuration;
	public GameObject buffIcon;
	public Text buffText;

	public BuffList(SkillPrefab newBuff, int newBuffDuration, GameObject newBuffIcon, Text newBuffText)
	{
		buffScript = newBuff;
		buffDuration = newBuffDuration;
		buffIcon = newBuffIcon;
		buffText = newBuffText;
	}

	public int CompareTo(BuffList other)
	{
		if (other == null)
		{
			return 1;
		}

		return (buffDuration) - (other.buffDuration);
	}
}

public class Player : MonoBehaviour
{
	[Header("Stats")]
	public float Damage;
	public float CritChance;
	public float currentHealth;
	public float maxHealth;
	/// <summary>
	/// Starts at 0 each battle and grows by manaRegen at each turn start, up to maxMana.
	/// </summary>
	public float currentMana;
	public float manaRegen;
	public float maxMana;
	public float waitTimer;
	public float minWaitTime;
	public float currentWaitTime;
	public float Speed;

	[Header("UI")]
	public Text healthText;
	public Text manaText;
	public Slider HealthBar;
	public Slider ManaBar;
	public Slider WaitTimeBar;
	public Text damageText;
	public GameObject AttackBuffImage;
	public GameObject AutoReviveBuffImage;
	public GameObject DefendBuffImage;
	public GameObject BuffIconsHolder;

	[Header("Sound")]
	public AudioClip hitSound;
	public AudioClip healSound;
	public AudioClip blockSound;
	public AudioClip critSound;
	public AudioClip reviveSound;
	public AudioClip attackBuffSound;
	public AudioSource soundPlayer;

	[Header("Other")]
	public BattleManager BattleManagerScript;
	/// <summary>
	/// Active buffs; AttackBuff and CheckReviveStatus lengthen a matching entry rather than add
	/// another.
	/// </summary>
	public List<BuffList> BuffList = new List<BuffList>();
	public List<BuffList> BuffsToRemove = new List<BuffList>();
	/// <summary>
	/// While true, incoming enemy damage is halved; startDefend sets it and the end of the Defend
	/// buff clears it.
	/// </summary>
	public bool Defending;
	public Animator playerAnimator;
	public Animator cameraAnimator;
	public GameObject SkillsGroup;

	void Start()
    {
		currentHealth = maxHealth;
		// Mana starts empty, while health starts full.
		currentMana = 0;
		healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);
		manaText.text = string.Format("{0}/{1}", currentMana, maxMana);
		HealthBar.maxValue = maxHealth;
		HealthBar.value = currentHealth;
		ManaBar.maxValue = maxMana;
		ManaBar.value = currentMana;

		waitTimer = 0;
		WaitTimeBar.maxValue = minWaitTime;
		currentWaitTime = minWaitTime;
		WaitTimeBar.value = waitTimer;

		playerAnimator = GetComponent<Animator>();
		cameraAnimator = GameObject.FindWithTag("MainCamera").GetComponent<Animator>();
		soundPlayer = GetComponent<AudioSource>();
	}

    void Update()
    {
    	
    }
	
	/// <summary>
	/// Same timing rule as the enemy side: returns true once waitTimer reaches currentWaitTime and
	/// keeps doing so until ResetWaitTimer.
	/// </summary>
	public bool UpdateWaitTimer()
	{
		waitTimer += Time.deltaTime * Speed;
		WaitTimeBar.value = waitTimer;
		
		if (waitTimer >= currentWaitTime)
		{
			WaitTimeBar.fillRect.GetComponent<Image>().color = new Color32(193, 122, 255, 255);
			WaitTimeBar.value = currentWaitTime;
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

	public void checkState()
	{
		string currentState = BattleManagerScript.currentState;

		// IndexOf returns -1 when this member is not in DeadPlayers, so a support skill only lands
		// on a living member.
		if (currentState == "Support" && BattleManagerScript.DeadPlayers.IndexOf(gameObject) < 0)
		{
			BattleManagerScript.CloseAllUI();
			ApplySupport(BattleManagerScript.currentSkill, BattleManagerScript.currentTurn, BattleManagerScript.currentTurnPlayerScript, BattleManagerScript.battleText);
			
		}
		else if (currentState == "Revive")
		{
			// Revive goes ahead for living and dead targets alike; CheckReviveStatus picks between
			// an auto-revive buff and a direct revive.
			BattleManagerScript.CloseAllUI();
			CheckReviveStatus(BattleManagerScript.currentSkill, BattleManagerScript.currentTurn, BattleManagerScript.currentTurnPlayerScript, BattleManagerScript.battleText);
		}
	}

	public void StartTurnPrep(AudioClip startTurnSound)
	{
		soundPlayer.clip = startTurnSound;
		soundPlayer.PlayOneShot(startTurnSound);
		playerAnimator.SetTrigger("StartTurn");
		// Buffs tick before regeneration, so an expiring attack buff is undone as the turn starts.
		checkBuffs();
		updateMana();
	}

	/// <summary>
	/// Counts each buff down one turn in both its stored duration and its icon label, then removes
	/// expired ones in a second loop, because removing from BuffList inside its foreach would
	/// throw.
	/// </summary>
	public void checkBuffs()
	{
		foreach (BuffList buffList in BuffList)
		{
			buffList.buffDuration--;
			int tempDuration = int.Parse(buffList.buffText.text) - 1;
			buffList.buffText.text = tempDuration.ToString();

			if (buffList.buffDuration <= 0)
			{
				BuffsToRemove.Add(buffList);
			}
		}

		foreach (BuffList buffHasEnded in BuffsToRemove)
		{
			if (buffHasEnded.buffScript.isAttackBuff)
			{
				// Divides out the multiply AttackBuff made with the same skill's percent: at 150,
				// Damage 20 became 30 and returns to 20.
				Damage /= (buffHasEnded.buffScript.damageBuffPercent / 100.0F);
			}

			if (buffHasEnded.buffScript.isDefend)
			{
				Defending = false;
			}

			Destroy(buffHasEnded.buffIcon);
			BuffList.Remove(buffHasEnded);
		}

		BuffsToRemove.Clear();
	}

	/// <summary>
	/// Drops every buff at once while undoing attack multipliers and Defend, so Damage and
	/// Defending are back to their unbuffed values afterwards.
	/// </summary>
	public void ClearBuffs()
	{
		foreach (BuffList buffListTemp in BuffList)
		{
			if (buffListTemp.buffScript.isAttackBuff)
			{
				Damage /= (buffListTemp.buffScript.damageBuffPercent / 100.0F);
			}

			if (buffListTemp.buffScript.isDefend)
			{
				Defending = false;
			}

			Destroy(buffListTemp.buffIcon);
		}

		BuffList.Clear();
	}

	public void updateMana()
	{
		// With manaRegen 15 and maxMana 100, 90 becomes 105 and is capped at 100.
		currentMana += manaRegen;
		if (currentMana > maxMana)
		{
			currentMana = maxMana;
		}
		manaText.text = string.Format("{0}/{1}", currentMana, maxMana);
		ManaBar.value = currentMana;
	}

	public void takeDamage(Enemy enemyScript, SkillPrefab currentSkill)
	{
		BattleManagerScript.currentState = "Standby";
		StartCoroutine(takeDamageText(enemyScript, currentSkill));
	}

	/// <summary>
	/// Mirrors the hit on an enemy: the enemy's Damage times the skill multiplier, raised by
	/// CritDamageMultiplier when the roll falls under the combined crit chance, halved when
	/// Defending, then floored. Damage 12 with multiplier 1.5 and no crit or defend gives 18.
	/// </summary>
	IEnumerator takeDamageText(Enemy enemyScript, SkillPrefab currentSkill)
	{
		float damageTaken = enemyScript.Damage * currentSkill.DamageMultiplier;
		float CritChance = enemyScript.CritChance + currentSkill.CritChance;
		int CritRandomizer = UnityEngine.Random.Range(0, 100);
		bool isCrit = false;

		if (CritRandomizer < CritChance)
		{
			damageTaken = damageTaken * currentSkill.CritDamageMultiplier;
			isCrit = true;
		}

		if (Defending)
		{
			damageTaken /= 2;
		}

		damageTaken = Mathf.Floor(damageTaken);
		damageText.text = damageTaken.ToString();

		if (isCrit)
		{
			soundPlayer.clip = hitSound;
			soundPlayer.PlayOneShot(hitSound);
			playerAnimator.SetTrigger("ShakeCritStart");
			yield return new WaitForSeconds(0.7f);

			soundPlayer.clip = critSound;
			soundPlayer.PlayOneShot(critSound);
			playerAnimator.SetTrigger("ShakeHorizontalCrit");
			cameraAnimator.SetTrigger("CameraShake");
		}
		else
		{
			soundPlayer.clip = hitSound;
			soundPlayer.PlayOneShot(hitSound);
			playerAnimator.SetTrigger("ShakeHorizontal");
		}

		if (isCrit)
		{			
			BattleManagerScript.battleText.text = string.Format("{0} crits {1} for {2} damage!", BattleManagerScript.currentTurn.name, name, damageTaken).ToUpper();
		}
		else
		{
			BattleManagerScript.battleText.text = string.Format("{0} hits {1} for {2} damage!", BattleManagerScript.currentTurn.name, name, damageTaken);
		}
		
		// Health is clamped at zero; the slider and label are updated from the clamped value.
		currentHealth -= damageTaken;

		if (currentHealth < 0)
		{
			currentHealth = 0;
		}

		healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);
		HealthBar.value = currentHealth;

		// EndTurn is deferred one second, after health and text are updated.
		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	public void selfDamage(SkillPrefab currentSkill)
	{
		BattleManagerScript.currentState = "Standby";
		StartCoroutine(selfDamageText(currentSkill));
	}

	/// <summary>
	/// Subtracts selfDamagePercentage of maxHealth unfloored but shows the floored amount: 10
	/// percent of 95 subtracts 9.5 and shows 9. It ends the turn the enemy's damageComputation left
	/// open.
	/// </summary>
	IEnumerator selfDamageText(SkillPrefab currentSkill)
	{
		currentHealth -= (currentSkill.selfDamagePercentage/100.0F) * maxHealth;

		if (currentHealth < 0)
		{
			currentHealth = 0;
		}

		damageText.text = Math.Floor((currentSkill.selfDamagePercentage/100.0F) * maxHealth).ToString();
		healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);
		HealthBar.value = currentHealth;

		BattleManagerScript.battleText.text = string.Format("{0} damages themselves for {1}% of their HP!", name, currentSkill.selfDamagePercentage);
		playerAnimator.SetTrigger("ShakeHorizontal");
		soundPlayer.clip = hitSound;
		soundPlayer.PlayOneShot(hitSound);

		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	public void Defend(SkillPrefab currentSkill)
	{
		BattleManagerScript.currentState = "Standby";
		StartCoroutine(startDefend(currentSkill));
	}

	/// <summary>
	/// Defend lasts the skill's buffDuration in turns; Defending stays true until checkBuffs or
	/// ClearBuffs removes this buff.
	/// </summary>
	IEnumerator startDefend(SkillPrefab currentSkill)
	{
		Defending = true;
		GameObject NewDefendBuffImage = Instantiate(DefendBuffImage, transform.position, transform.rotation, BuffIconsHolder.transform);
		NewDefendBuffImage.GetComponentInChildren<Text>().text = currentSkill.buffDuration.ToString();
		BuffList.Add(new BuffList(currentSkill, currentSkill.buffDuration, NewDefendBuffImage, NewDefendBuffImage.GetComponentInChildren<Text>()));
		soundPlayer.clip = blockSound;
		soundPlayer.PlayOneShot(blockSound);
		BattleManagerScript.battleText.text = string.Format("{0} defends!", name);
		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	/// <summary>
	/// Heals this member by HealPercent of its own maxHealth, capped at maxHealth, and starts the
	/// attack buff when the skill has one. With HealPercent 25 and maxHealth 200 the target gains
	/// 50. playerScript is the caster, who pays the mana inside the coroutines.
	/// </summary>
	public void ApplySupport(SkillPrefab currentSkill, GameObject currentTurn, Player playerScript, Text battleText)
	{
		BattleManagerScript.currentState = "Standby";

		if (currentSkill.isHeal)
		{
			currentHealth += (currentSkill.HealPercent / 100.0F) * maxHealth;

			if (currentHealth > maxHealth)
			{
				currentHealth = maxHealth;
			}

			HealthBar.value = currentHealth;
			healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);

			bool healSelf = false;
			
			// Comparing the caster's object with this one only picks the wording of the heal
			// message.
			if (currentTurn == gameObject)
			{
				healSelf = true;
			}
		
			StartCoroutine(HealthText(healSelf, currentTurn, currentSkill, battleText, playerScript));
		}

		if (currentSkill.isAttackBuff)
		{
			StartCoroutine(AttackBuff(currentSkill, currentTurn, battleText, playerScript));
		}
	}

	IEnumerator HealthText(bool healSelf, GameObject currentTurn, SkillPrefab currentSkill, Text battleText, Player playerScript)
	{
		if (healSelf)
		{
			battleText.text = string.Format("{0} healed themselves for {1}% of their HP!", currentTurn.name, currentSkill.HealPercent);
		}
		else
		{
			battleText.text = string.Format("{0} healed {1} for {2}% of their HP!", currentTurn.name, name, currentSkill.HealPercent);
		}

		// Mana is charged to the caster, not to the healed member.
		playerScript.currentMana -= currentSkill.ManaCost;
		playerScript.manaText.text = string.Format("{0}/{1}", playerScript.currentMana, playerScript.maxMana);
		playerScript.ManaBar.value = playerScript.currentMana;
		soundPlayer.clip = healSound;
		soundPlayer.PlayOneShot(healSound);

		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	/// <summary>
	/// If an attack buff is already active, only its duration grows, so Damage is multiplied once
	/// and the stored skill still holds the factor checkBuffs divides by. Otherwise Damage is
	/// multiplied by damageBuffPercent/100 and a new buff with its icon is added.
	/// </summary>
	IEnumerator AttackBuff(SkillPrefab currentSkill, GameObject currentTurn, Text battleText, Player playerScript)
	{
		bool hasAttackBuff = false;
		foreach (BuffList buffList in BuffList)
		{
			if (buffList.buffScript.isAttackBuff)
			{
				buffList.buffDuration += currentSkill.buffDuration;
				// The label is rewritten from buffDuration, so the two counters agree again.
				buffList.buffText.text = buffList.buffDuration.ToString();
				hasAttackBuff = true;
			}
		}

		if (!hasAttackBuff)
		{
			Damage *= (currentSkill.damageBuffPercent / 100.0F);
			GameObject NewAttackBuffImage = Instantiate(AttackBuffImage, transform.position, transform.rotation, BuffIconsHolder.transform);
			NewAttackBuffImage.GetComponentInChildren<Text>().text = currentSkill.buffDuration.ToString();
			BuffList.Add(new BuffList(currentSkill, currentSkill.buffDuration, NewAttackBuffImage, NewAttackBuffImage.GetComponentInChildren<Text>()));
			battleText.text = string.Format("{0}'s damage was buffed!", name);
		}
		else
		{
			battleText.text = string.Format("{0}'s attack buff duration was increased!", name);
		}

		playerScript.currentMana -= currentSkill.ManaCost;
		playerScript.manaText.text = string.Format("{0}/{1}", playerScript.currentMana, playerScript.maxMana);
		playerScript.ManaBar.value = playerScript.currentMana;
		soundPlayer.clip = attackBuffSound;
		soundPlayer.PlayOneShot(attackBuffSound);

		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	/// <summary>
	/// Each revive buff found is queued for removal and fires ApplyAutoRevive with its own stored
	/// skill. Removal waits until after the scan, because changing BuffList inside its foreach
	/// would throw. Returns true when one or more fired, and false with nothing changed otherwise.
	/// </summary>
	public bool FindAutoRevive()
	{
		bool hasAutoRevive = false;
		foreach (BuffList buffList in BuffList)
		{
			if (buffList.buffScript.isRevive)
			{
				hasAutoRevive = true;
				BuffsToRemove.Add(buffList);
				ApplyAutoRevive(buffList.buffScript, BattleManagerScript.battleText);
			}
		}

		if (hasAutoRevive)
		{
			foreach (BuffList buffListEnded in BuffsToRemove)
			{
				Destroy(buffListEnded.buffIcon);
				BuffList.Remove(buffListEnded);
			}

			BuffsToRemove.Clear();
			return true;
		}

		return false;
	}

	/// <summary>
	/// A living target gets an auto-revive buff, new or extended by the skill's duration, and the
	/// caster pays the mana; a target in DeadPlayers is revived at once through ApplyRevive.
	/// Extending a 2-turn buff with a 3-turn skill gives 5.
	/// </summary>
	public void CheckReviveStatus(SkillPrefab currentSkill, GameObject currentTurn, Player playerScript, Text battleText)
	{
		BattleManagerScript.currentState = "Standby";

		if (BattleManagerScript.DeadPlayers.IndexOf(gameObject) < 0)
		{
			bool hasAutoRevive = false;
			foreach (BuffList buffList in BuffList)
			{
				if (buffList.buffScript.isRevive)
				{
					// Extending keeps the larger heal percent of the two by keeping the skill that
					// has it; the skills themselves are left unchanged.
					if (currentSkill.HealPercent > buffList.buffScript.HealPercent)
					{
						buffList.buffScript = currentSkill;
					}

					buffList.buffDuration += currentSkill.buffDuration;
					buffList.buffText.text = buffList.buffDuration.ToString();
					hasAutoRevive = true;
				}
			}

			if (!hasAutoRevive)
			{
				GameObject NewAutoReviveBuffImage = Instantiate(AutoReviveBuffImage, transform.position, transform.rotation, BuffIconsHolder.transform);
				NewAutoReviveBuffImage.GetComponentInChildren<Text>().text = currentSkill.buffDuration.ToString();
				BuffList.Add(new BuffList(currentSkill, currentSkill.buffDuration, NewAutoReviveBuffImage, NewAutoReviveBuffImage.GetComponentInChildren<Text>()));
			}

			playerScript.currentMana -= currentSkill.ManaCost;
			playerScript.manaText.text = string.Format("{0}/{1}", playerScript.currentMana, playerScript.maxMana);
			playerScript.ManaBar.value = playerScript.currentMana;
			StartCoroutine(AutoReviveText(battleText, hasAutoRevive));
		}
		else
		{
			ApplyRevive(currentSkill, currentTurn, playerScript, battleText);
		}
	}

	IEnumerator AutoReviveText(Text battleText, bool hasAutoRevive)
	{
		// hasAutoRevive here means an existing buff was extended rather than added.
		if (hasAutoRevive)
		{
			battleText.text = string.Format("Auto-revive duration is increased!");
		}
		else
		{
			battleText.text = string.Format("{0} gets an auto-revive!", name);
		}

		soundPlayer.clip = reviveSound;
		soundPlayer.PlayOneShot(reviveSound);

		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	/// <summary>
	/// Moves this member from DeadPlayers to the end of PlayerSide, so an enemy Attack can pick it
	/// again, then adds HealPercent of maxHealth to its current health: from 0 with 50 percent of
	/// 120, health becomes 60.
	/// </summary>
	public void ApplyRevive(SkillPrefab currentSkill, GameObject currentTurn, Player playerScript, Text battleText)
	{
		BattleManagerScript.currentState = "Standby";
		BattleManagerScript.DeadPlayers.Remove(gameObject);
		BattleManagerScript.PlayerSide.Add(gameObject);

		currentHealth += (currentSkill.HealPercent / 100.0F) * maxHealth;
		HealthBar.value = currentHealth;
		healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);

		playerScript.currentMana -= currentSkill.ManaCost;
		playerScript.manaText.text = string.Format("{0}/{1}", playerScript.currentMana, playerScript.maxMana);
		playerScript.ManaBar.value = playerScript.currentMana;
		soundPlayer.clip = reviveSound;
		soundPlayer.PlayOneShot(reviveSound);
		
		StartCoroutine(ReviveText(currentSkill, battleText));
	}

	/// <summary>
	/// Works like ApplyRevive but uses the buff's stored skill and charges no mana, which was paid
	/// when the buff was granted.
	/// </summary>
	public void ApplyAutoRevive(SkillPrefab buffSkill, Text battleText)
	{
		BattleManagerScript.currentState = "Standby";
		BattleManagerScript.DeadPlayers.Remove(gameObject);
		BattleManagerScript.PlayerSide.Add(gameObject);

		currentHealth += (buffSkill.HealPercent / 100.0F) * maxHealth;
		HealthBar.value = currentHealth;
		healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);

		soundPlayer.clip = reviveSound;
		soundPlayer.PlayOneShot(reviveSound);
		
		StartCoroutine(ReviveText(buffSkill, battleText));
	}

	IEnumerator ReviveText(SkillPrefab currentSkill, Text battleText)
	{
		// Both revive paths end the turn here after a one-second wait.
		battleText.text = string.Format("{0} is revived for {1}% of their HP!", name, currentSkill.HealPercent);
		yield return new WaitForSeconds(1);
		BattleManagerScript.EndTurn();
	}

	public void Death()
	{
		// Clearing buffs also divides out any attack buff, so a revived member starts from
		// unbuffed Damage with an empty wait bar.
		ClearBuffs();
		ResetWaitTimer();
	}
}
