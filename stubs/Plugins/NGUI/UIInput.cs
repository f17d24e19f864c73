// Stand-in for the NGUI plug-in: UIInput, a text field. It keeps its value (validated as NGUI does), shows it (or
// its default text) on its label, takes the selection, runs onChange when its value changes and onSubmit. There is no
// keyboard: a host types by setting value and calling Submit(). This project's NGUI adds ForceSelect/ForceDeselect
// and the suppressSelect / suppressDeselect / suppressKeyboard switches.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum Validation { None, Name }

	/// <summary>The input that has the selection.</summary>
	public static UIInput selection;

	public UILabel label;
	public Validation validation = Validation.None;
	public Color activeTextColor = Color.white;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>The input whose onChange is running (its handlers' changes do not run it again).</summary>
	public static UIInput current;

	/// <summary>Taps do not select the field (only ForceSelect does).</summary>
	public bool suppressSelect;
	/// <summary>Losing the selection is ignored (only ForceDeselect deselects).</summary>
	public bool suppressDeselect;
	/// <summary>Selection does not bring up the on-screen keyboard.</summary>
	public bool suppressKeyboard;

	[SerializeField] protected string mValue;
	[System.NonSerialized] protected string mDefaultText = "";
	[System.NonSerialized] protected bool mDoInit = true;
	[System.NonSerialized] protected Color mDefaultColor = Color.white;

	public string defaultText
	{
		get
		{
			if (mDoInit) Init();
			return mDefaultText;
		}
		set
		{
			if (mDoInit) Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get
		{
			if (mDoInit) Init();
			return mValue;
		}
		set { Set(value); }
	}

	public string text { get { return value; } set { this.value = value; } }

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value)
			{
				if (isSelected) UICamera.selectedObject = null;
			}
			else Select();
		}
	}

	protected void Init()
	{
		if (!mDoInit) return;
		mDoInit = false;
		if (mValue == null) mValue = "";
		if (label != null)
		{
			mDefaultText = label.text;
			mDefaultColor = label.color;
		}
	}

	protected virtual void Awake() { Init(); }

	protected virtual void Start() { UpdateLabel(); }

	void Set(string value)
	{
		if (mDoInit) Init();
		string old = mValue;
		mValue = Validate(value);
		UpdateLabel();
		if (mValue != old && current == null)
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}

	/// <summary>Runs the value's characters through the field's validation, dropping those it rejects.</summary>
	public string Validate(string val)
	{
		if (string.IsNullOrEmpty(val)) return "";
		if (validation == Validation.None) return val;
		StringBuilder sb = new StringBuilder(val.Length);
		for (int i = 0; i < val.Length; i++)
		{
			char c = Validate(sb.ToString(), sb.Length, val[i]);
			if (c != 0) sb.Append(c);
		}
		return sb.ToString();
	}

	protected char Validate(string text, int pos, char ch)
	{
		switch (validation)
		{
			case Validation.Name:
			{
				char last = pos > 0 ? text[pos - 1] : ' ';
				if (char.IsLetter(ch))
				{
					// A letter after a space (or first) is capitalised; other letters lower-cased.
					if (last == ' ') return char.ToUpperInvariant(ch);
					return char.ToLowerInvariant(ch);
				}
				if (ch == ' ') return (pos > 0 && last != ' ' && last != '\'') ? ch : (char)0;
				if (ch == '\'') return (pos > 0 && last != ' ' && last != '\'' && !text.Contains("'")) ? ch : (char)0;
				return (char)0;
			}
		}
		return ch;
	}

	/// <summary>Shows the value on the label, or the default text when empty and not being edited.</summary>
	public void UpdateLabel()
	{
		if (label == null) return;
		if (mDoInit) Init();
		bool showDefault = string.IsNullOrEmpty(mValue) && !isSelected;
		label.text = showDefault ? mDefaultText : mValue;
		label.color = (showDefault || !isSelected) ? mDefaultColor : activeTextColor;
	}

	/// <summary>Runs onSubmit.</summary>
	public void Submit() { EventDelegate.Execute(onSubmit); }

	/// <summary>Selects the field whatever suppressSelect says.</summary>
	public void ForceSelect() { Select(); }

	/// <summary>Deselects the field whatever suppressDeselect says.</summary>
	public void ForceDeselect()
	{
		if (selection != this) return;
		Deselect();
		if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
	}

	void Select()
	{
		if (mDoInit) Init();
		if (selection == this) return;
		if (selection != null) selection.Deselect();
		selection = this;
		if (UICamera.selectedObject != gameObject) UICamera.selectedObject = gameObject;
		UpdateLabel();
	}

	void Deselect()
	{
		if (selection != this) return;
		selection = null;
		UpdateLabel();
	}

	/// <summary>NGUI's selection message, sent by UICamera when the field is tapped or loses the selection.</summary>
	protected virtual void OnSelect(bool isSelected)
	{
		if (isSelected)
		{
			if (!suppressSelect) Select();
		}
		else if (!suppressDeselect)
		{
			Deselect();
		}
	}

	protected virtual void OnDisable()
	{
		if (selection == this) Deselect();
	}
}
