/*
 * Every frame, also in the editor, lowers the font size by fontMultiplier points for each
 * character beyond maxCharsCount.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FontSizeController : MonoBehaviour {
	public Text text;
	public int defaultFontSize = 20;

	public int maxCharsCount = 10;

	public float fontMultiplier = 1;

	private void Update () {
		int charsCount = text.text.Length;
		if (charsCount > maxCharsCount) {
			// Example: default 20, max 10, multiplier 1 and 14 characters give 20 - 4 = 16.
			int size = defaultFontSize - (int)((charsCount - maxCharsCount) * fontMultiplier);
			if (text.fontSize != size) {
				text.fontSize = size;
			}
		} else if (text.fontSize != defaultFontSize) {
			text.fontSize = defaultFontSize;
		}
	}
}
