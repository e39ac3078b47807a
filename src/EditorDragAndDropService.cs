using UnityEngine;

namespace Carbon.Core.Unity
{
	public class EditorDragAndDropService : MonoBehaviour
	{
		public static GUISkin LevelEditorSkin;
		public static bool IsDragging;
		public static Texture2D DraggedItemSprite;
		public static Rect ContainerRect;

		private const float kOutlinerDraggedObjectHeight = 30;
		private const float kOutlinerDraggedObjectWidth = 300;

		private const int kMaxCharCount = 40;

		private const string kPrefix = "   ";
		private const string kSuffix = "...";

		private static string mDraggedItemName;

		public static string DraggedItemName
		{
			// Write-only; prefixes three spaces and caps at 40 characters plus "...", so at most
			// 43 characters are stored.
			set
			{
				var fullName = kPrefix + value;

				if(fullName.Length > kMaxCharCount)
				{
					// Truncation counts the prefix, leaving 37 characters of the name itself.
					fullName = fullName.Substring(0, kMaxCharCount) + kSuffix;
				}

				mDraggedItemName = fullName;
			}
		}

		public void OnGUI()
		{
			GUI.skin = LevelEditorSkin;

			if(IsDragging)
			{
				// Depth 0 keeps the preview drawn over other GUI layers.
				GUI.depth = 0;

				var draggedItemContent = new GUIContent(mDraggedItemName, DraggedItemSprite);

				// Calculates a rect of the size of the dragged item and shows it on the current position of our mouse
				GUI.Box(new Rect(Event.current.mousePosition.x - kOutlinerDraggedObjectWidth / 2f, Event.current.mousePosition.y - 15, kOutlinerDraggedObjectWidth, kOutlinerDraggedObjectHeight), draggedItemContent, "OutlinerDraggedObject");

				// If the mouse is no longer pressed the drag and drop item should be destroyed.
				if(Event.current.type == EventType.MouseUp)
				{
					// Ends the drag on mouse release; the preview stops drawing from the next
					// OnGUI call.
					IsDragging = false;
				}
			}
		}
	}
}
