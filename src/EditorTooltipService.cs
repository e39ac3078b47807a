using UnityEngine;

namespace Carbon.Core.Unity
{
	public class EditorTooltipService : MonoBehaviour
	{
		public static GUISkin LevelEditorSkin;
		public static string CurrentTooltip;

		string mPreviousTooltip;
		Rect mTooltipRect;

		const int kTooltipPadding = 5;
		const int kTooltipOffset = 20;

		public void OnGUI()
		{
			GUI.skin = LevelEditorSkin;

			if(!string.IsNullOrEmpty(CurrentTooltip))
			{
				GUIContent content = new GUIContent(CurrentTooltip);

				// Calculate the tooltip only if we change the current tooltip
				if(!CurrentTooltip.Equals(mPreviousTooltip))
				{
					// Determine the right size
					Vector2 size = EditorToolHelper.CalculateContentRectSize(content, "LETooltip");

					// Set it on the mouse position + an offset
					mTooltipRect = new Rect(Event.current.mousePosition.x + kTooltipOffset, Event.current.mousePosition.y + kTooltipOffset, size.x + kTooltipPadding, size.y);
				}

				// Set the correct depth so the tooltips are correctly above all other elements
				GUI.depth = 0;

				// Draw the tooltip
				GUI.Box(mTooltipRect, CurrentTooltip, "LETooltip");
			}

			// Save the current string, so we can determine if a tooltip has changed
			mPreviousTooltip = CurrentTooltip;
		}
	}
}
