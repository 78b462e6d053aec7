/*
 * Provides the shared vocabulary and helpers for reading and writing RDML XML with LINQ to XML.
 * String constants give the element and attribute names, and protected helpers either build
 * XElement and XAttribute content or read typed values back. The writers turn double sequences
 * into comma-separated text rounded to configured digit counts, and the list readers split that
 * same text; both use the invariant culture. Single-value readers fall back to an empty string, 0,
 * false, null, the default enum or the current time when the attribute or child element is absent,
 * and throw on text that does not parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Eco.Model.Export
{
	public class RdmlBase
	{
		/// <summary>
		/// The constants below are XML element and attribute names plus a few fixed values;
		/// renaming one changes what every reader and writer using it matches.
		/// </summary>
		protected const string RDML_ECO_VERSION = "rdmlEcoVersion";
		protected const string RDML_ECO_VERSION_VALUE = "4.0";
		protected const string RDML = "rdml";
		protected const string VERSION = "version";
		protected const string RDML_VERSION = "1.1";
		protected const string DATE_MADE = "dateMade";
		protected const string DATE_UPDATED = "dateUpdated";
		protected const string RQ_SINGLEPLEX_METHOD = "rqSingleplexMethod";
		protected const string RQ_ALGORITHM = "rqAlgorithm";
		protected const string SAMPLE = "sample";
		protected const string CONTROL_TYPE = "controlType";
		protected const string MARKER = "marker";
		protected const string TARGET = "target";
		protected const string TAR = "tar";
		protected const string ID = "id";
		protected const string ABBREVIATE = "abbrev";
		protected const string ALLELE1 = "allele1";
		protected const string ALLELE2 = "allele2";
		protected const string BASE = "base";
		protected const string INDEX = "index";
		protected const string COLOR = "color";
		protected const string REFERENCE = "reference";
		protected const string QUENCHER = "quencher";
		protected const string ASSAY_ROLE = "assayRole";
		protected const string CALL_TYPE = "callType";
		protected const string QUANTITY = "quantity";
		protected const string QUANTITIES = "quantities";
		protected const string QUANTITY_UNIT = "quantityUnit";
		protected const string AUTO_BASELINE = "autoBaseline";
		protected const string AUTO_THRESHOLD = "autoThreshold";
		protected const string BASELINE_START = "baselineStart";
		protected const string BASELINE_END = "baselineEnd";
		protected const string THRESHOLD = "threshold";
		protected const string CQ_VARIATION = "cqVariation";
		protected const string DYEID = "dyeId";
		protected const string AMPLIFICATION_EFFICIENCY = "amplificationEfficiency";
		protected const string EFFICIENCY_ERROR = "efficiencyError";
		protected const string PRE_MELT_START = "preMeltStart";
		protected const string PRE_MELT_END = "preMeltEnd";
		protected const string POST_MELT_START = "postMeltStart";
		protected const string POST_MELT_END = "postMeltEnd";
		protected const string EXPERIMENT = "experiment";
		protected const string DESCRIPTION = "description";
		protected const string RUN = "run";
		protected const string START = "start";
		protected const string FINISH = "finish";
		protected const string COMPUTER = "computer";
		protected const string ECO_VERSION = "ecoversion";
		protected const string INSTRUMENT_ID = "intrumentId";
		protected const string INSTRUMENT_VERSION = "instrumentVersion";
		protected const string ROX_NORMALIZATION = "roxNormalization";
		protected const string MOTHER_PLATE = "motherPlate";
		protected const string PCR_FORMAT = "pcrFormat";
		protected const string ROWS = "rows";
		protected const string COLUMNS = "columns";
		protected const string REACT = "react";
		protected const string DATA = "data";

		protected const string CQ = "cq";
		protected const string EXCL = "excl";
		protected const string PLATE_CONTROL = "plateControl";
		protected const string ADP = "adp";
		protected const string ARP = "arp";
		protected const string CPD = "cpd";
		protected const string CPM = "cpm";
		protected const string MDP = "mdp";
		protected const string RMD = "rmd";
		protected const string RAW = "raw";
		protected const string CHANNEL = "channel";
		protected const string CYC = "cyc";
		protected const string TMP = "tmp";
		protected const string FLUOR = "fluor";
		protected const string TM1 = "tm1";
		protected const string TM2 = "tm2";
		protected const string TM3 = "tm3";
		protected const string THERMAL_CYCLING_CONDITIONS = "thermalCyclingConditions";
		protected const string TEMPERATURE = "temperature";
		protected const string STAGE = "stage";
		protected const string STEP = "step";
		protected const string DURATION = "duration";
		protected const string LOOP = "loop";
		protected const string GOTO = "goto";
		protected const string REPEAT = "repeat";
		protected const string NR = "nr";
		protected const string TYPE = "type";
		protected const string RAMP_TYPE = "rampType";
		protected const string COLLECT_RAMP = "collectRamp";
		protected const string COLLECT_HOLD = "collectHold";

		protected Study _study;
		
		protected DateTime DateMade { get; set; }
		protected DateTime DateUpdated { get; set; }
		
		// Helper methods to create xml elements
		// ---------------------------------------------------------------------
		protected void AddElement(string name, object value, List<XElement> elements)
		{
			// Value must not be null because ToString is called on it, and numbers and dates are
			// formatted with the current culture here.
			elements.Add(new XElement(name, value.ToString()));
		}
		// ---------------------------------------------------------------------
		protected object[] CreateAttributes(Dictionary<string, object> attributes)
		{
			// Entries with a null value are dropped, so an optional field produces no attribute at
			// all. Other values are converted with LINQ to XML's XML formatting, which writes an
			// infinite double as INF; GetAttributeNullableDouble reads that back. The Cast yields
			// an object[] that can be passed as the params content of an XElement constructor.
			return 	attributes.Where(item => item.Value != null)
				  		      .Select(item => new XAttribute(item.Key, item.Value))
				  		      .Cast<Object>()
				  		      .ToArray();
		}
		// ---------------------------------------------------------------------
		protected object[] CreateElements(Dictionary<string, object> elements)
		{
			// Same null filtering as CreateAttributes, but each pair becomes a child element; a
			// LINQ to XML node passed as the value becomes nested content rather than text.
			return 	elements.Where(item => item.Value != null)
				  		    .Select(item => new XElement(item.Key, item.Value))
				  		    .Cast<Object>()
				  		    .ToArray();
		}
		// Helper methods to convert to string
		// ---------------------------------------------------------------------
		protected string GetArrayString(IEnumerable<double> values)
		{
			// Joins the values with commas and no spaces, each rounded to MaxRoundingDigits. For
			// example, {1.23456, 2} with 3 digits gives "1.235,2", and an empty sequence gives an
			// empty string; GetAttributeDoubles splits this format back.
			StringBuilder sb = new StringBuilder();
			bool isFirst = true;
			foreach (double dRaw in values)
			{
				double? d = dRaw;
				if (isFirst) 
				{
					isFirst = false;
				}
				else 
				{
					sb.Append(",");
				}
				// Rounding goes through the nullable overload, but d is never null here. Appending
				// the double uses the invariant culture, so the decimal separator never clashes
				// with the list separator.
				sb.Append(RoundingDigits(d).Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}
		// ---------------------------------------------------------------------
		protected string GetStandardQuantityArrayString(IEnumerable<double> values)
		{
			// Same format as GetArrayString, but rounded with the standard-quantity digit setting.
			StringBuilder sb = new StringBuilder();
			bool isFirst = true;
			foreach (double dRaw in values)
			{
				double? d = dRaw;
				if (isFirst) 
				{
					isFirst = false;
				}
				else 
				{
					sb.Append(",");
				}
				sb.Append(StandardQuantityRoundingDigits(d).Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}
		// ---------------------------------------------------------------------
		public static double? RoundingDigits(double? value)
		{
			// Null passes straight through, so optional values stay absent. The setting is read on
			// every call, and Math.Round sends midpoints to even, so with 0 digits 2.5 gives 2 and
			// 3.5 gives 4.
			if (!value.HasValue)
				return null;
			return Math.Round(value.Value, Properties.Settings.Default.MaxRoundingDigits);
		}
		// ---------------------------------------------------------------------
		public static double? StandardQuantityRoundingDigits(double? value)
		{
			if (!value.HasValue)
				return null;
			return Math.Round(value.Value, Properties.Settings.Default.MaxStandardQuantityRoundingDigits);
		}
		// Helper methods to read attributes and elements 
		// ---------------------------------------------------------------------
		protected string GetAttributeString(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			if (attribute != null) return attribute.Value;
			return string.Empty;
		}
		// ---------------------------------------------------------------------
		protected int GetAttributeHex(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			// Hex text takes no 0x prefix: "FF" gives 255, "FFFFFFFF" gives -1 because the bits
			// fill the int, and malformed text throws FormatException.
			if (attribute != null) return Int32.Parse(attribute.Value, System.Globalization.NumberStyles.HexNumber);
			return 0;
		}
		// ---------------------------------------------------------------------
		protected bool GetAttributeBoolean(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			// bool.Parse takes "true" or "false" in any case; text such as "1" or "yes" throws
			// FormatException.
			if (attribute != null) return bool.Parse(attribute.Value);
			return false;
		}
		// ---------------------------------------------------------------------
		protected int GetAttributeInt(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			// A missing attribute gives 0, so 0 also stands for absent; present text is parsed
			// with the current culture.
			if (attribute != null) return Int32.Parse(attribute.Value);
			return 0;
		}
		// ---------------------------------------------------------------------
		protected double GetAttributeDouble(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			if (attribute != null) return Double.Parse(attribute.Value);
			return 0;
		}
		// ---------------------------------------------------------------------
		protected double? GetAttributeNullableDouble(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			// Returns null when the attribute is absent, so callers can tell a missing value from
			// 0. The exact strings INF and -INF, the spelling LINQ to XML writes for infinite
			// doubles, are mapped before Double.Parse, which reads all other text with the current
			// culture.
			if (attribute == null)
				return null;
			else if (attribute.Value == "INF")
				return Double.PositiveInfinity;
			else if (attribute.Value == "-INF")
				return Double.NegativeInfinity;

			return Double.Parse(attribute.Value);
		}
		// ---------------------------------------------------------------------
		protected string GetElementString(XElement element, string tokenName)
		{
			XElement child = element.Element(tokenName);
			if (child != null)
				return (string)child;
			return string.Empty;
		}
		// ---------------------------------------------------------------------
		protected int GetElementInt(XElement element, string tokenName)
		{
			XElement child = element.Element(tokenName);
			if (child != null)
				return Int32.Parse(child.Value);
			return 0;
		}
		// ---------------------------------------------------------------------
		protected double GetElementDouble(XElement element, string tokenName)
		{
			XElement child = element.Element(tokenName);
			if (child != null)
				return Double.Parse(child.Value);
			return 0;
		}
		// ---------------------------------------------------------------------
		protected double? GetElementNullableDouble(XElement element, string tokenName)
		{
			XElement child = element.Element(tokenName);
			// Unlike GetElementDouble, a missing child gives null, not 0, and INF is not mapped
			// here.
			if (child != null)
				return Double.Parse(child.Value);
			return null;
		}
		// ---------------------------------------------------------------------
		protected T GetAttributeEnum<T>(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			// Parsing ignores case and also accepts numeric text. A missing attribute gives
			// default(T), the enum value 0, and an unknown name throws ArgumentException.
			return attribute == null ? default(T) : (T)Enum.Parse(typeof(T), attribute.Value, true);
		}
		// ---------------------------------------------------------------------
		protected T GetElementEnum<T>(XElement element, string tokenName)
		{
			XElement child = element.Element(tokenName);
			return child == null ? default(T) : (T)Enum.Parse(typeof(T), child.Value, true);
		}
		// ---------------------------------------------------------------------
		protected double[] GetAttributeDoubles(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			if (attribute == null) return new double[0];
			// Empty entries are dropped, so "1.5,,2" gives {1.5, 2} and an empty attribute gives
			// an empty array; the invariant culture matches what GetArrayString writes.
			string[] values = ((string)attribute).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			return values.Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}
		
		protected ObservableCollection<double> GetAttributeObservableDoubles(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			if (attribute == null) return new ObservableCollection<double>();
			string[] values = ((string)attribute).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			// Same parsing as GetAttributeDoubles, copied into a new collection that raises change
			// notifications.
			return new ObservableCollection<double>(values.Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
		}
		
		protected DateTime GetAttributeDateTime(XElement element, string tokenName)
		{
			XAttribute attribute = element.Attribute(tokenName);
			if (attribute != null) return DateTime.Parse(attribute.Value);
			// A missing attribute yields the local time at the moment of reading, so two reads of
			// the same document can differ; present text is parsed with the current culture.
			return DateTime.Now;
		}
	}
}
