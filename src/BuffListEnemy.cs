/*
 * Holds one timed buff on an enemy: its name, turns left, the icon object shown for it and that
 * icon's count text; instances compare by turns remaining.
 */
using System; 
using UnityEngine; 
using UnityEngine.UI;

public class BuffListEnemy : IComparable<BuffListEnemy>
{
	public string buffName;
	public int buffDuration;
	public GameObject buffIcon;
	public Text buffText;

	public BuffListEnemy(string newBuffName, int newBuffDuration, GameObject newBuffIcon, Text newBuffText)
	{
		buffName = newBuffName;
		buffDuration = newBuffDuration;
		buffIcon = newBuffIcon;
		buffText = newBuffText;
	}

	public int CompareTo(BuffListEnemy other)
	{
		if (other == null)
		{
			return 1;
		}

		return (buffDuration) - (other.buffDuration);
	}
}
