/*
 * Reformats the number field as the user types and raises mobileNumberChanged with the country
 * code prefixed to the digits, or with an empty string when the field is cleared. SetFormat stores
 * the code, shows it without "+" in the code field and reformats the current text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MobileNumberField : MonoBehaviour 
{
    public delegate void MobileNumberChanged(string number);
    public MobileNumberChanged mobileNumberChanged;

	string code = "";
	string format = "";
	[SerializeField] InputField codeInputField;
	[SerializeField] InputField numberInputField;

	public bool Interactable
	{
		set
		{
			codeInputField.interactable = value;
			numberInputField.interactable = value;
		}
	}

	public void Clear()
	{
		numberInputField.text = "";
	}

	void Awake()
	{
		numberInputField.keyboardType = TouchScreenKeyboardType.NumberPad;
		numberInputField.onValueChanged.AddListener(OnValueChange);
	}

	public void SetFormat(string code, string format)
	{
		this.code = code;
		this.format = format;
		OnValueChange(numberInputField.text);
	}

	void OnValueChange(string number)
	{
		codeInputField.text = code.Replace("+", "");

		if (string.IsNullOrEmpty(number))
		{
			numberInputField.text = "";
			if (mobileNumberChanged != null)
			{
				mobileNumberChanged("");
			}
			return;
		}
		else
		{
			// Strips the code, "+" and spaces, so reformatting already formatted text yields the
			// same digits.
			number = number.Replace(code, "").Replace("+", "").Replace(" ", "");
            // format becomes one 15-character group, so structure has one entry and the output is
            // the first 15 digits with no spaces; e.g. "+7 123" with code "+7" shows "123" and the
            // event gets "+7123".
            format = "000000000000000";
            string[] structure = format.Split(' ');
			string outPut = "";
			for (int i = 0; i < structure.Length; i++)
			{
				int position = 0;
				if (i > 0)
				{
					for (int j = 0; j < i; j++)
						position += structure[j].Length;
				}
				if (number.Length > position)
				{
					if (i > 0)
						outPut += " ";
					outPut += number.Substring(position, Mathf.Min(structure[i].Length, number.Length - position));
				}
			}
			numberInputField.text = outPut;
			if (mobileNumberChanged != null)
			{
				number = code + number;
				mobileNumberChanged(number);
			}
		}
		numberInputField.caretPosition = numberInputField.text.Length;
	}
}
