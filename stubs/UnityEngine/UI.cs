// A plain stand-in for Unity's UI components, which are not on these machines: they hold their
// values and draw nothing. A button runs its listeners when the start clicks it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
	}

	public class Image : Component
	{
		public Color32 color;
	}

	public class Slider : Component
	{
		public float value;
		public float maxValue;
		public RectTransform fillRect;
	}

	public class Button : Component
	{
		public bool interactable = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent
		{
			List<Action> listeners = new List<Action>();

			public void AddListener(Action call)
			{
				listeners.Add(call);
			}

			public void Invoke()
			{
				foreach (Action call in listeners)
				{
					call();
				}
			}
		}
	}
}
