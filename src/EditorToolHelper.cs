/*
 * Static GUI helpers that measure content under a named style of the current skin and build
 * GUIContent arrays pairing textures with names.
 */
using UnityEngine;

namespace Carbon.Core.Unity
{
	public static class EditorToolHelper
	{
		public static Vector2 CalculateContentRectSize(GUIContent content, string styleName)
		{
			// Determine the size by calculating the content with the given style
			return GUI.skin.GetStyle(styleName).CalcSize(content);
		}

		public static GUIContent[] GenerateContentArray<TName>(Texture2D[] spriteArray, TName[] nameArray)
		{
			// Mismatched lengths give null rather than a partial array, so callers must check.
			if(spriteArray.Length != nameArray.Length)
			{
				return null;
			}

			var contentArray = new GUIContent[spriteArray.Length];

			for(int i = 0; i < spriteArray.Length; i++)
			{
				// The name's ToString is passed as the tooltip, not the label text.
				contentArray[i] = new GUIContent(spriteArray[i], nameArray[i].ToString());
			}

			return contentArray;
		}
	}
}
