/*
 * Hands out turns and settles each one. While the state is Waiting, Update advances every player's
 * wait timer, then every enemy's. The first combatant reporting a full bar takes the turn. An
 * enemy acts at once through Move, while a player gets its skill menu opened and the state becomes
 * SelectSkill. EndTurn resets the acting combatant's timer, removes the fallen, and sets
 * BattleOver or Waiting. The state strings are shared with SkillPrefab and Battle.
 */
using System.Collections.Generic; 
using UnityEngine; 
using UnityEngine.UI;

/// <summary>
/// Runs the battle: fills the wait bars, hands out turns, and after each turn removes the fallen
/// and checks whether one side has won.
/// </summary>
public class BattleManager : MonoBehaviour
{
	[Header("Turn")]
	public string currentState = "Waiting";
	public GameObject currentTurn;
	public Player currentTurnPlayerScript;
	public SkillPrefab currentSkill;

	[Header("Sides")]
	public List<GameObject> PlayerSide = new List<GameObject>();
	public List<GameObject> EnemySide = new List<GameObject>();
	public List<GameObject> DeadPlayers = new List<GameObject>();

	[Header("UI")]
	public Text battleText;

	[Header("Sound")]
	public AudioClip startTurnSound;

	void Update()
	{
		// Bars fill only while nobody has the turn; the first full bar takes it.
		if (currentState != "Waiting")
		{
			return;
		}

		GameObject nextTurn = null;

		foreach (GameObject player in PlayerSide)
		{
			// The timer call comes before the nextTurn test, so every bar still advances after a
			// turn holder is found; on a tie, players win over enemies, and earlier list entries
			// over later ones.
			if (player.GetComponent<Player>().UpdateWaitTimer() && nextTurn == null)
			{
				nextTurn = player;
			}
		}

		foreach (GameObject enemy in EnemySide)
		{
			if (enemy.GetComponent<Enemy>().UpdateWaitTimer() && nextTurn == null)
			{
				nextTurn = enemy;
			}
		}

		if (nextTurn == null)
		{
			return;
		}

		currentTurn = nextTurn;
		Enemy enemyScript = nextTurn.GetComponent<Enemy>();

		if (enemyScript != null)
		{
			enemyScript.StartTurnPrep(startTurnSound);
			enemyScript.Move();
		}
		else
		{
			Player playerScript = nextTurn.GetComponent<Player>();
			playerScript.StartTurnPrep(startTurnSound);
			currentTurnPlayerScript = playerScript;
			playerScript.SkillsGroup.SetActive(true);
			currentState = "SelectSkill";
		}
	}

	public void CloseAllUI()
	{
		foreach (GameObject player in PlayerSide)
		{
			player.GetComponent<Player>().SkillsGroup.SetActive(false);
		}
	}

	public void EndTurn()
	{
		// currentTurn must still hold the combatant that just acted.
		Player turnPlayer = currentTurn.GetComponent<Player>();

		if (turnPlayer != null)
		{
			turnPlayer.ResetWaitTimer();
		}
		else
		{
			currentTurn.GetComponent<Enemy>().ResetWaitTimer();
		}

		// Iterating over a copy allows removal from EnemySide inside the loop.
		foreach (GameObject enemy in EnemySide.ToArray())
		{
			Enemy enemyScript = enemy.GetComponent<Enemy>();

			if (enemyScript.currentHealth <= 0)
			{
				enemyScript.Death();
				EnemySide.Remove(enemy);
			}
		}

		foreach (GameObject player in PlayerSide.ToArray())
		{
			Player playerScript = player.GetComponent<Player>();

			if (playerScript.currentHealth <= 0)
			{
				PlayerSide.Remove(player);
				DeadPlayers.Add(player);

				// An auto-revive shows its text and then ends the turn again.
				if (playerScript.FindAutoRevive())
				{
					// Returning here also skips the remaining fallen players and the win check in
					// this call.
					return;
				}

				playerScript.Death();
			}
		}

		// Enemies are checked first, so if both sides are empty at once, the players win.
		if (EnemySide.Count == 0)
		{
			currentState = "BattleOver";
			battleText.text = "The players win!";
		}
		else if (PlayerSide.Count == 0)
		{
			currentState = "BattleOver";
			battleText.text = "The enemies win!";
		}
		else
		{
			currentState = "Waiting";
		}
	}
}
