// Stand-in for the NGUI plug-in: UILabel (a text widget: keeps its text, font size, alignment, gradient and
// reports the wrapped text and printed size), UIFont (a font reference) and NGUIText (the text layout: word wrapping against the label's
// width with a fixed glyph advance of half the font size, NGUI colour/style tags taking no room).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mMaxLineCount;

	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	/// <summary>When set (the default), a UIButton's state colours reach this label; cleared, the label keeps its own colour.</summary>
	public bool EnableButtonStateColoration = true;

	string mProcessedText;
	Vector2 mPrintedSize;
	bool mShouldBeProcessed = true;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			MarkAsChanged();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { value = Mathf.Clamp(value, 0, 256); if (mFontSize != value) { mFontSize = value; MarkAsChanged(); } }
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { if (mAlignment != value) { mAlignment = value; MarkAsChanged(); } }
	}

	/// <summary>The text as laid out: wrapped to the label's width (and line limit).</summary>
	public string processedText
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return mProcessedText;
		}
	}

	/// <summary>Size of the laid-out text, in the label's pixels.</summary>
	public Vector2 printedSize
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return mPrintedSize;
		}
	}

	public override void MarkAsChanged()
	{
		mShouldBeProcessed = true;
		base.MarkAsChanged();
	}

	/// <summary>Loads this label's settings into NGUIText, for NGUIText's static calls.</summary>
	public void UpdateNGUIText()
	{
		NGUIText.fontSize = mFontSize;
		NGUIText.maxLines = mMaxLineCount;
		NGUIText.rectWidth = mOverflow == Overflow.ResizeFreely ? 1000000 : mWidth;
		NGUIText.rectHeight = mOverflow == Overflow.ClampContent ? mHeight : 1000000;
	}

	void ProcessText()
	{
		mShouldBeProcessed = false;
		UpdateNGUIText();
		NGUIText.WrapText(mText, out mProcessedText);
		mPrintedSize = NGUIText.CalculatePrintedSize(mProcessedText);
		if (mOverflow == Overflow.ResizeFreely)
		{
			mWidth = Mathf.Max(minWidth, Mathf.RoundToInt(mPrintedSize.x));
			mHeight = Mathf.Max(minHeight, Mathf.RoundToInt(mPrintedSize.y));
		}
		else if (mOverflow == Overflow.ResizeHeight)
		{
			mHeight = Mathf.Max(minHeight, Mathf.RoundToInt(mPrintedSize.y));
		}
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) ProcessText();
	}
}

public class UIFont : MonoBehaviour
{
	[SerializeField] UIFont mReplacement;

	/// <summary>The font this one forwards to (NGUI's reference fonts), or null.</summary>
	public UIFont replacement
	{
		get { return mReplacement; }
		set
		{
			UIFont rep = value;
			if (rep == this) rep = null;
			mReplacement = rep;
		}
	}
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }

	public static int fontSize = 16;
	public static int maxLines;
	public static int rectWidth = 1000000;
	public static int rectHeight = 1000000;

	static readonly Regex sTags = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|/?c|/?url(?:=[^\]]*)?)\]");

	/// <summary>Horizontal advance of one glyph: half the font size.</summary>
	static float glyphWidth { get { return fontSize * 0.5f; } }
	static float lineHeight { get { return fontSize; } }

	public static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		return sTags.Replace(text, "");
	}

	/// <summary>Printed width of a single line.</summary>
	public static float CalculateWidth(string line)
	{
		string s = StripSymbols(line);
		if (string.IsNullOrEmpty(s)) return 0f;
		return s.Length * glyphWidth;
	}

	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		string[] lines = text.Split('\n');
		float w = 0f;
		foreach (string l in lines) w = Mathf.Max(w, CalculateWidth(l));
		return new Vector2(w, lines.Length * lineHeight);
	}

	/// <summary>Breaks the text into lines that fit rectWidth, at spaces where possible. Returns false when the
	/// text needed more lines than maxLines or rectHeight allow (the lines that fit are returned).</summary>
	public static bool WrapText(string text, out string finalText)
	{
		if (string.IsNullOrEmpty(text))
		{
			finalText = "";
			return true;
		}
		int lineLimit = maxLines > 0 ? maxLines : int.MaxValue;
		if (rectHeight < 1000000 && lineHeight > 0)
			lineLimit = Mathf.Min(lineLimit, Mathf.Max(1, Mathf.FloorToInt(rectHeight / lineHeight)));
		List<string> lines = new List<string>();
		bool fits = true;
		foreach (string para in text.Replace("\r\n", "\n").Split('\n'))
		{
			StringBuilder line = new StringBuilder();
			foreach (string word in para.Split(' '))
			{
				string candidate = line.Length == 0 ? word : line + " " + word;
				if (line.Length == 0 || CalculateWidth(candidate) <= rectWidth)
				{
					line.Clear().Append(candidate);
				}
				else
				{
					lines.Add(line.ToString());
					line.Clear().Append(word);
				}
				// A single word wider than the line is broken between characters.
				while (line.Length > 1 && CalculateWidth(line.ToString()) > rectWidth)
				{
					string s = line.ToString();
					int cut = s.Length - 1;
					while (cut > 1 && CalculateWidth(s.Substring(0, cut)) > rectWidth) --cut;
					lines.Add(s.Substring(0, cut));
					line.Clear().Append(s.Substring(cut));
				}
			}
			lines.Add(line.ToString());
		}
		if (lines.Count > lineLimit)
		{
			fits = false;
			lines.RemoveRange(lineLimit, lines.Count - lineLimit);
		}
		finalText = string.Join("\n", lines);
		return fits;
	}
}
