using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A store product: its store SKU and platform, whether it is offered (Available) and shown in
/// the shop (not Hidden), its list price in dollars (DefaultMSRP), the premium currency it gives
/// and the triggers that grant its contents ("Contents"). The IAP managers fill in what the store
/// reports: EntityTemplateId, FormattedPrice, ItemName, ItemDescription; DeriveCurrencyCodeAndPrice
/// then works out the symbol, currency code and number from the formatted price.
/// </summary>
public class InAppPurchaseComponent : BaseComponent
{
	public string SkuName;
	public string Platform;
	public bool Available = true;
	public bool Hidden;
	public double DefaultMSRP;
	public int PremiumCurrencyAmount;
	public string IconName;
	public string BannerLoc;
	public TriggerData[] Contents = new TriggerData[0];

	public string EntityTemplateId;
	public double Price;
	public string FormattedPrice;
	public string CurrencySymbol;
	public string CurrencyCode;
	public string ItemName;
	public string ItemDescription;

	protected static readonly Dictionary<string, string> SymbolCodes = new Dictionary<string, string>
	{
		{ "$", "USD" }, { "US$", "USD" }, { "€", "EUR" }, { "£", "GBP" }, { "¥", "JPY" }, { "₩", "KRW" },
		{ "₽", "RUB" }, { "R$", "BRL" }, { "C$", "CAD" }, { "CA$", "CAD" }, { "A$", "AUD" }, { "AU$", "AUD" },
		{ "NZ$", "NZD" }, { "MX$", "MXN" }, { "HK$", "HKD" }, { "NT$", "TWD" }, { "₹", "INR" }, { "₺", "TRY" },
		{ "zł", "PLN" }, { "kr", "SEK" }, { "CHF", "CHF" }, { "₪", "ILS" }, { "฿", "THB" }, { "₫", "VND" },
		{ "₱", "PHP" }, { "Rp", "IDR" }, { "RM", "MYR" }, { "S$", "SGD" }, { "R", "ZAR" }, { "Kč", "CZK" },
	};

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		if (componentData.ContainsKey("Contents"))
		{
			Contents = TriggerComponent.populateTriggerArray(entityName, "Contents", componentData["Contents"] as List<object>);
		}

		base.InitializeComponent(entityName, componentData);
		EntityTemplateId = entityName;
		Price = DefaultMSRP;
	}

	/// <summary>
	/// Splits FormattedPrice ("$4.99", "4,99 €", "US$ 1,299.00", "CHF 5.00") into the symbol, the
	/// number (Price) and the ISO currency code (a three-letter code in the text is taken as is;
	/// otherwise the symbol's; otherwise the one already set, or USD).
	/// </summary>
	public void DeriveCurrencyCodeAndPrice()
	{
		if (string.IsNullOrEmpty(FormattedPrice))
		{
			return;
		}

		StringBuilder symbol = new StringBuilder();
		StringBuilder number = new StringBuilder();
		foreach (char c in FormattedPrice)
		{
			if (char.IsDigit(c) || ((c == '.' || c == ',') && number.Length > 0))
			{
				number.Append(c);
			}
			else if (!char.IsWhiteSpace(c) && c != '\u00A0')
			{
				symbol.Append(c);
			}
		}

		string sym = symbol.ToString().Trim('.', ',');
		if (sym.Length > 0)
		{
			CurrencySymbol = sym;
		}

		double parsed;
		if (TryParseAmount(number.ToString().TrimEnd('.', ','), out parsed))
		{
			Price = parsed;
		}

		string code;
		if (sym.Length == 3 && sym.ToUpperInvariant() == sym && IsLetters(sym))
		{
			CurrencyCode = sym;
		}
		else if (SymbolCodes.TryGetValue(sym, out code))
		{
			CurrencyCode = code;
		}
		else if (string.IsNullOrEmpty(CurrencyCode))
		{
			CurrencyCode = "USD";
		}
	}

	protected static bool IsLetters(string text)
	{
		foreach (char c in text)
		{
			if (!char.IsLetter(c))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The last '.' or ',' followed by one or two digits is the decimal mark; the others group
	/// thousands.
	/// </summary>
	protected static bool TryParseAmount(string text, out double amount)
	{
		amount = 0;
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		int mark = text.LastIndexOfAny(new char[] { '.', ',' });
		string whole = text;
		string fraction = string.Empty;
		if (mark >= 0 && text.Length - mark - 1 <= 2)
		{
			whole = text.Substring(0, mark);
			fraction = text.Substring(mark + 1);
		}
		whole = whole.Replace(".", string.Empty).Replace(",", string.Empty);
		string normal = fraction.Length > 0 ? whole + "." + fraction : whole;
		return double.TryParse(normal, NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
	}
}
