using UnityEngine; 

/// <summary>
/// One skill, on a button of a player's skill menu or in an enemy's skill group. Its flags say
/// which kind it is; Player and Enemy read the numbers.
/// </summary>
public class SkillPrefab : MonoBehaviour
{
	[Header("Kind")]
	public bool isRegularAttack;
	public bool isAttackSkill;
	public bool isDefend;
	public bool isHeal;
	public bool isAttackBuff;
	public bool isRevive;
	public bool hasSelfDamage;

	[Header("Stats")]
	public int Priority;
	public int buffDuration;
	public float DamageMultiplier;
	public float CritChance;
	public float CritDamageMultiplier;
	public float ManaCost;
	public float selfDamagePercentage;
	public float damageBuffPercent;
	public float HealPercent;

	[Header("Other")]
	public BattleManager BattleManagerScript;

	/// <summary>
	/// Called when the skill's button is clicked: the skill becomes the current one and the battle
	/// waits for a click on a target, except Defend, which acts at once.
	/// </summary>
	public void SelectSkill()
	{
		BattleManagerScript.currentSkill = this;

		if (isRegularAttack || isAttackSkill)
		{
			BattleManagerScript.currentState = "Attack";
		}
		else if (isHeal || isAttackBuff)
		{
			BattleManagerScript.currentState = "Support";
		}
		else if (isRevive)
		{
			BattleManagerScript.currentState = "Revive";
		}
		else if (isDefend)
		{
			BattleManagerScript.CloseAllUI();
			BattleManagerScript.currentTurnPlayerScript.Defend(this);
		}
	}
}
