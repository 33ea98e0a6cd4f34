/*
 * Holds the settings of one database field and fills defaults for them. Most typed bool, int and
 * long properties are written to JSON and skipped in XML, while a string twin ending in
 * _Serialized carries each one as a "1"/"0" or decimal XML attribute. Both go through the same
 * setter, and each explicit setter raises the shared AGPVars.IsDirty flag. The constructor first
 * copies per-user registry defaults. LoadFld_ewDB then copies a column description and calls
 * LoadFldDefault, which derives display, edit, search and quoting settings from the data type
 * through the private helpers. GetV and SetV read and write properties by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace DORLERO
{
	//===================================================================
	// AGPField
	//

	// ** [NAMING CONVENTION]
	// Public PROPERTY firstchar form = FldXxxxxx; e.g. FldSourceField
	// Private VARAIBLE firstchar form = _FldXxxxxxx; e.g. _FldSourceField

	[Serializable]
	public class AGPField
	{
		/// <summary>
		/// Runtime-only state. Both serializer attributes keep it out of saved files, and as an
		/// auto-property it does not raise AGPVars.IsDirty when set, so flagging fields for
		/// synchronization does not mark the project changed.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public bool FldSync { get; set; } // Field need to sync? (See: Menu->Table->Synchronize)

		/// <summary>
		/// Follows the same runtime-only rules as FldSync: it is never saved and never marks the
		/// project dirty. Unlike the other string settings it starts as null, not String.Empty, on
		/// each new instance.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public string FldSyncMessage { get; set; } // Field sync message (See: Menu->Table->Synchronize)

		/// <summary>
		/// Auto-property, so it starts at 0 on every new or deserialized instance and must be
		/// assigned again after each load. Assigning it leaves AGPVars.IsDirty untouched.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public int FldSeq { get; set; } // Field client seq, not saved to AGPFile, loaded programatically

		/// <summary>
		/// Stored both as the XML attribute FldName and in JSON, since it has no JsonIgnore. The
		/// setter also runs during deserialization, so loading a file marks the project dirty and
		/// rebuilds FldVar from the loaded name.
		/// </summary>
		[XmlAttribute("FldName")]
		public string FldName // Name
		{
			get 
			{ 
				return _FldName; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				// Null and empty both collapse to String.Empty, so the getter never hands out
				// null.
				_FldName = !String.IsNullOrEmpty(value) ? value : String.Empty;
				// FldVar is recomputed on every assignment, so it always tracks the current name.
				// A value written straight into FldVar survives only until FldName is set again.
				// FldVar has to be derived here because the XML form never stores it.
				FldVar = AGPVars.strfieldName(_FldName, "x_");
			}
		}

		/// <summary>
		/// Plain auto-property with no dirty flag and no null normalization. It is skipped in XML
		/// but written to JSON. If a JSON document lists it after FldName, the stored value
		/// replaces the one the FldName setter computed.
		/// </summary>
		[XmlIgnore]
		public string FldVar { get; set; } // Variable

		[XmlIgnore]
		public string FldParm // Parameter
		{
			get
			{
				// Returns FldVar minus its first two characters: FldVar "x_Qty" gives "Qty" and
				// FldVar "x_" gives String.Empty. A null, empty or one-character FldVar also gives
				// String.Empty instead of throwing. Because it is get-only, SetV cannot assign it
				// and returns false, and a registry value with this name makes LoadDefault throw.
				return (!String.IsNullOrEmpty(FldVar) && FldVar.Length >= 2) ? FldVar.Substring(2) : String.Empty;
			}
		}

		// @property

		[JsonIgnore]
		[XmlIgnore]
		public string Key
		{
			// Alias of FldName that both serializers skip, so the name is written only once. Reads
			// and writes go straight through FldName and carry all of its side effects.
			get { return FldName; }
			// The normalization here repeats the one in FldName, so Key = null still leaves
			// FldName as String.Empty and rebuilds FldVar.
			set { FldName = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}

		/// <summary>
		/// Initialized to String.Empty so FldName returns a non-null value even on an instance
		/// whose name was never set.
		/// </summary>
		private string _FldName = String.Empty;

		/// <summary>
		/// First of the bool, int and long settings that share one pattern. The typed property is
		/// what code and JSON use, XmlSerializer skips it, and it raises AGPVars.IsDirty on every
		/// set, even when the new value equals the old one.
		/// </summary>
		[XmlIgnore]
		public bool FldAlias // Alias Name
		{
			get 
			{ 
				return _FldAlias; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldAlias = value;
			}
		}

		/// <summary>
		/// XML twin of FldAlias, hidden from JSON so the value is not stored twice. It reads and
		/// writes through FldAlias, so the backing field and the dirty flag behave exactly as with
		/// a direct assignment.
		/// </summary>
		[JsonIgnore]
		[XmlAttribute("FldAlias")]
		public string FldAlias_Serialized
		{
			get
			{
				// Booleans are stored as "1" or "0" rather than the "true"/"false" text
				// XmlSerializer would write for a bool.
				return FldAlias ? "1" : "0";
			}
			set
			{
				// Only the exact string "1" yields true; "0", "true", "True", " 1" and null all
				// yield false. When the attribute is absent XmlSerializer never calls this setter,
				// so the field initializer default is kept.
				FldAlias = value == "1";
			}
		}

		/// <summary>
		/// Used whenever the XML attribute is missing, and before LoadDefault or LoadFld_ewDB
		/// assign anything.
		/// </summary>
		private bool _FldAlias = false;

		/// <summary>
		/// First of the string settings, each stored as an XML attribute and a JSON value. Null or
		/// empty input is stored as String.Empty, so callers can use string methods on the getter
		/// without null checks.
		/// </summary>
		[XmlAttribute("FldSourceName")]
		public string FldSourceName // Source Name
		{
			get 
			{ 
				return _FldSourceName; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSourceName = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		/// <summary>
		/// This value and the neighbouring source name and source field are independent strings
		/// saved exactly as given. Nothing in this class checks that the named table or field
		/// exists.
		/// </summary>
		[XmlAttribute("FldSourceTable")]
		public string FldSourceTable // Source Table Name
		{
			get
			{
				return _FldSourceTable;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSourceTable = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		[XmlAttribute("FldSourceField")]
		public string FldSourceField // Source Field Name
		{
			get
			{
				return _FldSourceField;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSourceField = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSourceName = String.Empty;
		private string _FldSourceTable = String.Empty;
		private string _FldSourceField = String.Empty;

		/// <summary>
		/// Holds the numeric code that the methods below compare against AGPVars.DataTypeEnum
		/// members. SetADOFldType is the usual writer, and LoadFld_ewDB forces adVarWChar for enum
		/// and set columns.
		/// </summary>
		[XmlIgnore]
		public int FldType // Data Type (ADODB.DataTypeEnum)
		{
			get 
			{ 
				return _FldType; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldType = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldType")]
		public string FldType_Serialized
		{
			get
			{
				// The integer is written as plain decimal text.
				return FldType.ToString();
			}
			set
			{
				// A missing or empty attribute value becomes 0. Text that is not a whole number
				// makes Convert.ToInt32 throw FormatException, and a value past the int range
				// throws OverflowException; either one aborts the XML load.
				FldType = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldType = 0;

		[XmlAttribute("FldTypeName")]
		public string FldTypeName // Field Data Type Name
		{
			get 
			{ 
				return _FldTypeName; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTypeName = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTypeName = String.Empty;

		/// <summary>
		/// Database-specific type code kept beside FldType. LoadFldDataTypeDefault and
		/// SetFldSrchOpr test it for 247 and 248, which are flagged there as native enum and set.
		/// </summary>
		[XmlIgnore]
		public int NativeDataType // Native Data Type
		{
			get 
			{ 
				return _NativeDataType; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_NativeDataType = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("NativeDataType")]
		public string NativeDataType_Serialized
		{
			get
			{
				return NativeDataType.ToString();
			}
			set
			{
				NativeDataType = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _NativeDataType = 0;

		/// <summary>
		/// Free SQL text stored as given; nothing in this class parses or validates it.
		/// </summary>
		[XmlAttribute("FldSQL")]
		public string FldSQL // SQL Expression (for source fields)
		{
			get
			{
				return _FldSQL;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSQL = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSQL = String.Empty;

		/// <summary>
		/// Only stored and serialized here; no method in this class sets or reads it.
		/// </summary>
		[XmlIgnore]
		public bool FldIsCustom // True if field is a custom field
		{
			get 
			{
				return _FldIsCustom;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldIsCustom = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldIsCustom")]
		public string FldIsCustom_Serialized
		{
			get
			{
				return FldIsCustom ? "1" : "0";
			}
			set
			{
				FldIsCustom = (value == "1");
			}
		}

		private bool _FldIsCustom = false;

		/// <summary>
		/// Decides most defaults. SetADOFldType sets it from the data type. LoadFldDefault and
		/// LoadFldDataTypeDefault copy or test it to switch generation, listing, viewing, adding,
		/// editing and searching on or off.
		/// </summary>
		[XmlIgnore]
		public bool FldSupport // Field supported
		{
			get 
			{
				return _FldSupport;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSupport = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSupport")]
		public string FldSupport_Serialized
		{
			get
			{
				return FldSupport ? "1" : "0";
			}
			set
			{
				FldSupport = (value == "1");
			}
		}

		private bool _FldSupport = false;

		/// <summary>
		/// Defaults to true through its initializer, so an XML file without a FldSort attribute
		/// loads a sortable field. No method here changes it.
		/// </summary>
		[XmlIgnore]
		public bool FldSort // True if field is sortable
		{
			get 
			{
				return _FldSort;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSort = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSort")]
		public string FldSort_Serialized
		{
			get
			{
				return FldSort ? "1" : "0";
			}
			set
			{
				FldSort = (value == "1");
			}
		}

		private bool _FldSort = true;

		/// <summary>
		/// Copied from the column size in LoadFld_ewDB. SetHtmlTag reuses it as FldTagMaxLength for
		/// character types.
		/// </summary>
		[XmlIgnore]
		public long FldSize // Field size
		{
			get 
			{ 
				return _FldSize;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSize = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSize")]
		public string FldSize_Serialized
		{
			get
			{
				return FldSize.ToString();
			}
			set
			{
				// Parsed as a 64-bit value; empty text gives 0.
				FldSize = Convert.ToInt64(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private long _FldSize = 0;

		/// <summary>
		/// FldUniqueIdx, FldZeroLen, FldReq, FldIsPrimaryKey and FldAutoIncrement are copied
		/// straight from the column description in LoadFld_ewDB. All five follow the same "1"/"0"
		/// XML pattern.
		/// </summary>
		[XmlIgnore]
		public bool FldUniqueIdx // Unique index
		{
			get 
			{ 
				return _FldUniqueIdx; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldUniqueIdx = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldUniqueIdx")]
		public string FldUniqueIdx_Serialized
		{
			get
			{
				return FldUniqueIdx ? "1" : "0";
			}
			set
			{
				FldUniqueIdx = value == "1";
			}
		}

		private bool _FldUniqueIdx = false;

		[XmlIgnore]
		public bool FldZeroLen // Null/Blank Allowed
		{
			get 
			{ 
				return _FldZeroLen; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldZeroLen = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldZeroLen")]
		public string FldZeroLen_Serialized
		{
			get
			{
				return FldZeroLen ? "1" : "0";
			}
			set
			{
				FldZeroLen = value == "1";
			}
		}

		private bool _FldZeroLen = false;

		[XmlIgnore]
		public bool FldReq // Required
		{
			get 
			{ 
				return _FldReq; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldReq = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldReq")]
		public string FldReq_Serialized
		{
			get
			{
				return FldReq ? "1" : "0";
			}
			set
			{
				FldReq = value == "1";
			}
		}

		private bool _FldReq = false;

		[XmlIgnore]
		public bool FldIsPrimaryKey // Primary Key
		{
			get 
			{ 
				return _FldIsPrimaryKey; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldIsPrimaryKey = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldIsPrimaryKey")]
		public string FldIsPrimaryKey_Serialized
		{
			get
			{
				return FldIsPrimaryKey ? "1" : "0";
			}
			set
			{
				FldIsPrimaryKey = value == "1";
			}
		}

		private bool _FldIsPrimaryKey = false;

		/// <summary>
		/// Drives several defaults. When it is true, SetHtmlTag leaves the HTML tag empty and
		/// LoadFldDefault turns FldAdd off.
		/// </summary>
		[XmlIgnore]
		public bool FldAutoIncrement // Auto Increment
		{
			get 
			{ 
				return _FldAutoIncrement; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldAutoIncrement = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldAutoIncrement")]
		public string FldAutoIncrement_Serialized
		{
			get
			{
				return FldAutoIncrement ? "1" : "0";
			}
			set
			{
				FldAutoIncrement = value == "1";
			}
		}

		private bool _FldAutoIncrement = false;

		/// <summary>
		/// Bit flags copied from ADOAttributes. LoadFldDefault tests the bits with values 8 and 4
		/// when the current database is SQL Server.
		/// </summary>
		[XmlIgnore]
		public long FldAttribute // Pass to ty_Field.Attributes
		{
			get 
			{ 
				return _FldAttribute; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldAttribute = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldAttribute")]
		public string FldAttribute_Serialized
		{
			get
			{
				return FldAttribute.ToString();
			}
			set
			{
				// Parsed with Convert.ToInt32 and widened to long, so the attribute text must fit
				// in the int range. A larger value throws OverflowException during load.
				FldAttribute = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private long _FldAttribute = 0;

		/// <summary>
		/// Kept as raw text and never parsed in this class.
		/// </summary>
		[XmlAttribute("FldMin")]
		public string FldMin
		{
			get
			{
				return _FldMin;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldMin = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldMin = String.Empty;

		[XmlAttribute("FldMax")]
		public string FldMax
		{
			get
			{
				return _FldMax;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldMax = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldMax = String.Empty;

		[XmlAttribute("FldErrMsg")]
		public string FldErrMsg // Error message for invalid field
		{
			get 
			{ 
				return _FldErrMsg; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldErrMsg = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldErrMsg = String.Empty;

		/// <summary>
		/// SetJSValidate writes INTEGER, FLOAT, DATE, TIME or GUID here according to the data type.
		/// For any other type it leaves the value as it was, so text fields keep whatever
		/// LoadDefault or a loaded file supplied.
		/// </summary>
		[XmlAttribute("FldValidate")]
		public string FldValidate // Field data type
		{
			get 
			{ 
				return _FldValidate; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldValidate = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldValidate = String.Empty;

		[XmlAttribute("FldServerValidateArgs")]
		public string FldServerValidateArgs // Validation arguments for non-dropdown fields
		{
			get
			{
				return _FldServerValidateArgs;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldServerValidateArgs = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldServerValidateArgs = String.Empty;

		[XmlAttribute("FldClientValidateArgs")]
		public string FldClientValidateArgs // Validation arguments for dropdown fields (Integrated into client side validation code)
		{
			get
			{
				return _FldClientValidateArgs;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldClientValidateArgs = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldClientValidateArgs = String.Empty;

		/// <summary>
		/// Separate from FldReq. FldReq copies the column's Required flag in LoadFld_ewDB, while
		/// LoadFldDefault always resets this one to false.
		/// </summary>
		[XmlIgnore]
		public bool FldRequired //Reserved for mobile mode
		{
			get 
			{ 
				return _FldRequired; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRequired = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRequired")]
		public string FldRequired_Serialized
		{
			get
			{
				return FldRequired ? "1" : "0";
			}
			set
			{
				FldRequired = value == "1";
			}
		}

		private bool _FldRequired = false;

		/// <summary>
		/// LoadFldDefault resets it to false, and nothing in this class turns it on for date types.
		/// </summary>
		[XmlIgnore]
		public bool FldPopCalendar // Use pop-up calendar
		{
			get 
			{ 
				return _FldPopCalendar; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldPopCalendar = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldPopCalendar")]
		public string FldPopCalendar_Serialized
		{
			get
			{
				return FldPopCalendar ? "1" : "0";
			}
			set
			{
				FldPopCalendar = value == "1";
			}
		}

		private bool _FldPopCalendar = false;

		/// <summary>
		/// LoadFldDefault starts it equal to FldSupport, and LoadFldDataTypeDefault forces it off
		/// for unsupported fields.
		/// </summary>
		[XmlIgnore]
		public bool FldGenerate // Generate code for field
		{
			get 
			{ 
				return _FldGenerate; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldGenerate = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldGenerate")]
		public string FldGenerate_Serialized
		{
			get
			{
				return FldGenerate ? "1" : "0";
			}
			set
			{
				FldGenerate = value == "1";
			}
		}

		private bool _FldGenerate = false;

		/// <summary>
		/// Set by LoadFldDefault: true only for supported fields whose type is not long text or
		/// binary.
		/// </summary>
		[XmlIgnore]
		public bool FldList // Display in List page
		{
			get 
			{ 
				return _FldList; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldList = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldList")]
		public string FldList_Serialized
		{
			get
			{
				return FldList ? "1" : "0";
			}
			set
			{
				FldList = value == "1";
			}
		}

		private bool _FldList = false;

		[XmlIgnore]
		public bool FldView // Display in View page
		{
			get 
			{ 
				return _FldView; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldView = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldView")]
		public string FldView_Serialized
		{
			get
			{
				return FldView ? "1" : "0";
			}
			set
			{
				FldView = value == "1";
			}
		}

		private bool _FldView = false;

		/// <summary>
		/// FldView, FldEdit and FldAdd start from FldSupport in LoadFldDefault. FldAdd is off for
		/// auto-increment columns, and on SQL Server the FldAttribute test there can switch off
		/// both FldAdd and FldEdit.
		/// </summary>
		[XmlIgnore]
		public bool FldEdit // Display in Edit page
		{
			get 
			{ 
				return _FldEdit; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldEdit = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldEdit")]
		public string FldEdit_Serialized
		{
			get
			{
				return FldEdit ? "1" : "0";
			}
			set
			{
				FldEdit = value == "1";
			}
		}

		private bool _FldEdit = false;

		[XmlIgnore]
		public bool FldAdd // Display in Add page
		{
			get 
			{ 
				return _FldAdd; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldAdd = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldAdd")]
		public string FldAdd_Serialized
		{
			get
			{
				return FldAdd ? "1" : "0";
			}
			set
			{
				FldAdd = value == "1";
			}
		}

		private bool _FldAdd = false;

		/// <summary>
		/// Always false after LoadFldDefault, because SetUpFldSearch clears it unconditionally.
		/// Only an assignment made after LoadFldDefault, or a value loaded from a file, can turn it
		/// on.
		/// </summary>
		[XmlIgnore]
		public bool FldSearch // Display in Search page
		{
			get 
			{ 
				return _FldSearch; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSearch = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSearch")]
		public string FldSearch_Serialized
		{
			get
			{
				return FldSearch ? "1" : "0";
			}
			set
			{
				FldSearch = value == "1";
			}
		}

		private bool _FldSearch = false;

		/// <summary>
		/// Computed by SetUpBasicSearch from FldType, FldSupport and FldHtmlTag.
		/// </summary>
		[XmlIgnore]
		public bool FldBasicSearch // Display in Basic Search page
		{
			get 
			{ 
				return _FldBasicSearch; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldBasicSearch = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldBasicSearch")]
		public string FldBasicSearch_Serialized
		{
			get
			{
				return FldBasicSearch ? "1" : "0";
			}
			set
			{
				FldBasicSearch = value == "1";
			}
		}

		private bool _FldBasicSearch = false;

		/// <summary>
		/// Cleared for unsupported fields in LoadFldDataTypeDefault; otherwise it keeps its initial
		/// or loaded value.
		/// </summary>
		[XmlIgnore]
		public bool FldExtendedBasicSearch // Display in Extended Basic Search page
		{
			get 
			{ 
				return _FldExtendedBasicSearch; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldExtendedBasicSearch = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldExtendedBasicSearch")]
		public string FldExtendedBasicSearch_Serialized
		{
			get
			{
				return FldExtendedBasicSearch ? "1" : "0";
			}
			set
			{
				FldExtendedBasicSearch = value == "1";
			}
		}

		private bool _FldExtendedBasicSearch = false;

		[XmlIgnore]
		public bool FldFilterDropDown // Display in Filter Drop Down page
		{
			get 
			{ 
				return _FldFilterDropDown; 
			}
			set 
			{
				AGPVars.IsDirty = true;
				_FldFilterDropDown = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldFilterDropDown")]
		public string FldFilterDropDown_Serialized
		{
			get
			{
				return FldFilterDropDown ? "1" : "0";
			}
			set
			{
				FldFilterDropDown = value == "1";
			}
		}

		private bool _FldFilterDropDown = false;

		/// <summary>
		/// This string and the default year, quarter, month and day strings below are stored as
		/// given. Nothing here checks them against each other.
		/// </summary>
		[XmlAttribute("FldDateSearch")]
		public string FldDateSearch // Date search used for non-Date/Time fields
		{
			get 
			{ 
				return _FldDateSearch; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldDateSearch = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDateSearch = String.Empty;

		[XmlAttribute("FldDateSearchDefaultYear")]
		public string FldDateSearchDefaultYear
		{
			get
			{
				return _FldDateSearchDefaultYear;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDateSearchDefaultYear = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDateSearchDefaultYear = String.Empty;

		[XmlAttribute("FldDateSearchDefaultQuarter")]
		public string FldDateSearchDefaultQuarter
		{
			get
			{
				return _FldDateSearchDefaultQuarter;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDateSearchDefaultQuarter = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDateSearchDefaultQuarter = String.Empty;

		[XmlAttribute("FldDateSearchDefaultMonth")]
		public string FldDateSearchDefaultMonth
		{
			get
			{
				return _FldDateSearchDefaultMonth;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDateSearchDefaultMonth = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDateSearchDefaultMonth = String.Empty;

		[XmlAttribute("FldDateSearchDefaultDay")]
		public string FldDateSearchDefaultDay
		{
			get
			{
				return _FldDateSearchDefaultDay;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDateSearchDefaultDay = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDateSearchDefaultDay = String.Empty;

		[XmlIgnore]
		public bool FldSearchMultiValue // For Search List of Values
		{
			get
			{
				return _FldSearchMultiValue;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSearchMultiValue = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSearchMultiValue")]
		public string FldFilFldSearchMultiValue_Serialized
		{
			get
			{
				return FldSearchMultiValue ? "1" : "0";
			}
			set
			{
				FldSearchMultiValue = value == "1";
			}
		}
		
		private bool _FldSearchMultiValue = false;

		[XmlIgnore]
		public bool FldRegister // Display in Register page
		{
			get 
			{ 
				return _FldRegister; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRegister = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRegister")]
		public string FldRegister_Serialized
		{
			get
			{
				return FldRegister ? "1" : "0";
			}
			set
			{
				FldRegister = value == "1";
			}
		}

		private bool _FldRegister = false;

		/// <summary>
		/// Filled by SetFldSrchOpr: "LIKE" for the character types it lists and "=" for everything
		/// else, including native enum and set columns.
		/// </summary>
		[XmlAttribute("FldSrchOpr")]
		public string FldSrchOpr // Search operator
		{
			get 
			{ 
				return _FldSrchOpr;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSrchOpr = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSrchOpr = String.Empty;

		[XmlAttribute("FldSrchOpr2")]
		public string FldSrchOpr2 // For Extended Search (from)
		{
			get
			{
				return _FldSrchOpr2;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSrchOpr2 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSrchOpr2 = String.Empty;

		[XmlAttribute("FldDefault")]
		public string FldDefault // Default value
		{
			get 
			{ 
				return _FldDefault; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldDefault = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDefault = String.Empty;

		[XmlAttribute("FldDefault2")]
		public string FldDefault2 // For Extended Search (to)
		{
			get
			{
				return _FldDefault2;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDefault2 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDefault2 = String.Empty;

		[XmlAttribute("FldDefaultSearch")]
		public string FldDefaultSearch // Default value for search
		{
			get
			{
				return _FldDefaultSearch;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDefaultSearch = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDefaultSearch = String.Empty;

		/// <summary>
		/// If still empty after LoadFld_ewDB, LoadFldDefault derives it from FldName through
		/// common.caption, so a caption that comes from the database always wins.
		/// </summary>
		[XmlAttribute("FldCaption")]
		public string FldCaption // Caption
		{
			get
			{
				return _FldCaption;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldCaption = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldCaption = String.Empty;

		/// <summary>
		/// LoadFldDefault sets "FORMATTED TEXT", and SetHtmlTag changes it to "IMAGE" for binary
		/// types. The later value wins because SetHtmlTag runs inside LoadFldDataTypeDefault after
		/// that reset.
		/// </summary>
		[XmlAttribute("FldViewTag")]
		public string FldViewTag // Format type in View page
		{
			get 
			{ 
				return _FldViewTag; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldViewTag = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldViewTag = String.Empty;

		[XmlIgnore]
		public bool FldViewThumbnail
		{
			get
			{
				return _FldViewThumbnail;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldViewThumbnail = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldViewThumbnail")]
		public string FldViewThumbnail_Serialized
		{
			get
			{
				return FldViewThumbnail ? "1" : "0";
			}
			set
			{
				FldViewThumbnail = (value == "1");
			}
		}

		private bool _FldViewThumbnail = false;

		/// <summary>
		/// Holds upper-case control names: TEXT, TEXTAREA, RADIO, CHECKBOX, FILE or SELECT.
		/// SetUpBasicSearch compares them with exact, case-sensitive equality. Auto-increment
		/// columns get String.Empty.
		/// </summary>
		[XmlAttribute("FldHtmlTag")]
		public string FldHtmlTag // Html Tag
		{
			get 
			{ 
				return _FldHtmlTag;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldHtmlTag = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldHtmlTag = String.Empty;

		/// <summary>
		/// SetHtmlTag writes 30 for most text and file inputs and 38 for GUIDs; other types keep
		/// their prior value.
		/// </summary>
		[XmlIgnore]
		public int FldTagSize // Field size (display size + 2) in html tags
		{
			get 
			{ 
				return _FldTagSize; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagSize = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagSize")]
		public string FldTagSize_Serialized
		{
			get
			{
				return FldTagSize.ToString();
			}
			set
			{
				FldTagSize = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldTagSize = 0;

		/// <summary>
		/// Set to FldSize for character types and to 38 for GUIDs; other types keep their prior
		/// value.
		/// </summary>
		[XmlIgnore]
		public long FldTagMaxLength // Maximum field size in html tags
		{
			get 
			{ 
				return _FldTagMaxLength; 
			} 
			set
			{ 
				AGPVars.IsDirty = true;
				_FldTagMaxLength = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagMaxLength")]
		public string FldTagMaxLength_Serialized
		{
			get
			{
				return FldTagMaxLength.ToString();
			}
			set
			{
				FldTagMaxLength = Convert.ToInt64(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private long _FldTagMaxLength = 0;

		[XmlAttribute("FldTagValues")]
		public string FldTagValues // Tag values for checkbox/select types
		{
			get 
			{ 
				return _FldTagValues; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				// Each CRLF becomes "|", so a list typed one option per line turns into the
				// "|"-separated form that LoadFldDataTypeDefault splits. For example, "a,b\r\nc,d"
				// is stored as "a,b|c,d". A lone "\n" or "\r" is left as is.
				_FldTagValues = !String.IsNullOrEmpty(value) ? value.Replace("\r\n", "|") : String.Empty;
			}
		}

		private string _FldTagValues = String.Empty;

		[XmlIgnore]
		public bool FldHtmlTagReadOnly
		{
			get
			{
				return _FldHtmlTagReadOnly;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldHtmlTagReadOnly = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldHtmlTagReadOnly")]
		public string FldHtmlTagReadOnly_Serialized
		{
			get
			{
				return FldHtmlTagReadOnly ? "1" : "0";
			}
			set
			{
				FldHtmlTagReadOnly = value == "1";
			}
		}

		private bool _FldHtmlTagReadOnly = false;

		[XmlAttribute("FldTagHiddenValue")]
		public string FldTagHiddenValue // Hidden styles
		{
			get
			{
				return _FldTagHiddenValue;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldTagHiddenValue = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagHiddenValue = String.Empty;

		/// <summary>
		/// LoadFldDefault resets this to "Values".
		/// </summary>
		[XmlAttribute("FldSelectType")]
		public string FldSelectType // Values/fields type for checkbox/select types
		{
			get 
			{ 
				return _FldSelectType; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSelectType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSelectType = String.Empty;

		[XmlAttribute("FldTagLnkTbl")]
		public string FldTagLnkTbl // Filter name for select list
		{
			get 
			{ 
				return _FldTagLnkTbl; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkTbl = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkTbl = String.Empty;

		[XmlAttribute("FldTagLnkFld")]
		public string FldTagLnkFld // Field name for select list
		{
			get 
			{ 
				return _FldTagLnkFld;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkFld = String.Empty;

		[XmlAttribute("FldTagLnkDisplay")]
		public string FldTagLnkDisplay // Display field name for select list
		{
			get 
			{ 
				return _FldTagLnkDisplay; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkDisplay = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkDisplay = String.Empty;

		[XmlAttribute("FldTagLnkDisp2")]
		public string FldTagLnkDisp2 // Display field name for select list 2
		{
			get 
			{ 
				return _FldTagLnkDisp2;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkDisp2 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkDisp2 = String.Empty;

		[XmlAttribute("FldTagLnkDisp3")]
		public string FldTagLnkDisp3 // Display field name for select list 3
		{
			get
			{
				return _FldTagLnkDisp3;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkDisp3 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkDisp3 = String.Empty;

		[XmlAttribute("FldTagLnkDisp4")]
		public string FldTagLnkDisp4 // Display field name for select list 4
		{
			get
			{
				return _FldTagLnkDisp4;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkDisp4 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkDisp4 = String.Empty;

		[XmlAttribute("FldTagLnkOrderBy")]
		public string FldTagLnkOrderBy // Order by field name for select list
		{
			get 
			{
				return _FldTagLnkOrderBy;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkOrderBy = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkOrderBy = String.Empty;

		[XmlAttribute("FldTagLnkOrderType")]
		public string FldTagLnkOrderType // Order type (ASC/DESC) for select list
		{
			get 
			{ 
				return _FldTagLnkOrderType; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkOrderType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagLnkOrderType = String.Empty;

		[XmlIgnore]
		public bool FldTagLnkDistinct // Distinct for select list
		{
			get 
			{ 
				return _FldTagLnkDistinct; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagLnkDistinct = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagLnkDistinct")]
		public string FldTagLnkDistinct_Serialized
		{
			get
			{
				return FldTagLnkDistinct ? "1" : "0";
			}
			set
			{
				FldTagLnkDistinct = value == "1";
			}
		}

		private bool _FldTagLnkDistinct = false;

		/// <summary>
		/// SetHtmlTag sets 35 here for TEXTAREA fields, and FldTagRows gets 4 in the same case.
		/// </summary>
		[XmlIgnore]
		public int FldTagCols // Width (pixels) for Checkbox Lists
		{
			get 
			{ 
				return _FldTagCols; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagCols = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagCols")]
		public string FldTagCols_Serialized
		{
			get
			{
				return FldTagCols.ToString();
			}
			set
			{
				FldTagCols = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldTagCols = 0;

		[XmlIgnore]
		public int FldTagRows // Height (pixels) for Checkbox Lists
		{
			get 
			{ 
				return _FldTagRows; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagRows = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagRows")]
		public string FldTagRows_Serialized
		{
			get
			{
				return FldTagRows.ToString();
			}
			set
			{
				FldTagRows = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldTagRows = 0;

		[XmlIgnore]
		public int FldTagImgWidth // Width (pixels) for Image Fields
		{
			get 
			{ 
				return _FldTagImgWidth; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagImgWidth = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagImgWidth")]
		public string FldTagImgWidth_Serialized
		{
			get
			{
				return FldTagImgWidth.ToString();
			}
			set
			{
				FldTagImgWidth = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldTagImgWidth = 0;

		[XmlIgnore]
		public int FldTagImgHeight // Height (pixels) for Image Fields
		{
			get 
			{ 
				return _FldTagImgHeight; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagImgHeight = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldTagImgHeight")]
		public string FldTagImgHeight_Serialized
		{
			get
			{
				return FldTagImgHeight.ToString();
			}
			set
			{
				FldTagImgHeight = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldTagImgHeight = 0;

		[XmlAttribute("FldTagAType")]
		public string FldTagAType // Anchor type
		{
			get 
			{ 
				return _FldTagAType;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagAType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagAType = String.Empty;

		[XmlAttribute("FldTagATarget")]
		public string FldTagATarget // Link target
		{
			get 
			{ 
				return _FldTagATarget;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagATarget = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagATarget = String.Empty;

		/// <summary>
		/// LoadFldDefault resets this to "None".
		/// </summary>
		[XmlAttribute("FldTagAPrefix")]
		public string FldTagAPrefix // Link prefix
		{
			get 
			{ 
				return _FldTagAPrefix;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagAPrefix = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagAPrefix = String.Empty;

		[XmlAttribute("FldTagASuffix")]
		public string FldTagASuffix // Link suffix
		{
			get 
			{ 
				return _FldTagASuffix;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldTagASuffix = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldTagASuffix = String.Empty;

		[XmlIgnore]
		public bool FldBold // Bold
		{
			get 
			{ 
				return _FldBold; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldBold = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldBold")]
		public string FldBold_Serialized
		{
			get
			{
				return FldBold ? "1" : "0";
			}
			set
			{
				FldBold = value == "1";
			}
		}

		private bool _FldBold = false;

		[XmlIgnore]
		public bool FldItalic // Italic
		{
			get 
			{ 
				return _FldItalic; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldItalic = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldItalic")]
		public string FldItalic_Serialized
		{
			get
			{
				return FldItalic ? "1" : "0";
			}
			set
			{
				FldItalic = value == "1";
			}
		}

		private bool _FldItalic = false;

		[XmlAttribute("FldAlign")]
		public string FldAlign // Alignment
		{
			get 
			{ 
				return _FldAlign; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldAlign = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldAlign = String.Empty;

		/// <summary>
		/// LoadFldDefault resets it to "None", and SetHtmlTag changes it to "Date/Time" for date
		/// and time types. This works only because SetHtmlTag runs after the reset.
		/// </summary>
		[XmlAttribute("FldFmtType")]
		public string FldFmtType // Format type
		{
			get 
			{ 
				return _FldFmtType; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldFmtType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldFmtType = String.Empty;

		/// <summary>
		/// SetHtmlTag sets 4 for time-only types; other types keep their prior value.
		/// </summary>
		[XmlIgnore]
		public int FldDtFormat // Date format (for date/time fields)
		{
			get 
			{ 
				return _FldDtFormat; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldDtFormat = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldDtFormat")]
		public string FldDtFormat_Serialized
		{
			get
			{
				return FldDtFormat.ToString();
			}
			set
			{
				FldDtFormat = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldDtFormat = 0;

		[XmlIgnore]
		public int FldNumDigits // Number of decimal digits (for number fields)
		{
			get 
			{ 
				return _FldNumDigits; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldNumDigits = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldNumDigits")]
		public string FldNumDigits_Serialized
		{
			get
			{
				return FldNumDigits.ToString();
			}
			set
			{
				FldNumDigits = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldNumDigits = 0;

		/// <summary>
		/// FldIncLeadDigit, FldUseParen and FldGpDigits are ints, not bools. LoadFldDefault gives
		/// all three the value -2, which this class never interprets.
		/// </summary>
		[XmlIgnore]
		public int FldIncLeadDigit // Include leading digit (for number fields)
		{
			get 
			{ 
				return _FldIncLeadDigit; 
			}
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldIncLeadDigit = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldIncLeadDigit")]
		public string FldIncLeadDigit_Serialized
		{
			get
			{
				return FldIncLeadDigit.ToString();
			}
			set
			{
				FldIncLeadDigit = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldIncLeadDigit = 0;

		[XmlIgnore]
		public int FldUseParen // Use parenthesis to indicate negative number
		{
			get 
			{ 
				return _FldUseParen; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldUseParen = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldUseParen")]
		public string FldUseParen_Serialized
		{
			get
			{
				return FldUseParen.ToString();
			}
			set
			{
				FldUseParen = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldUseParen = 0;

		[XmlIgnore]
		public int FldGpDigits // Group digits
		{
			get 
			{ 
				return _FldGpDigits; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldGpDigits = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldGpDigits")]
		public string FldGpDigits_Serialized
		{
			get
			{
				return FldGpDigits.ToString();
			}
			set
			{
				FldGpDigits = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldGpDigits = 0;

		[XmlAttribute("FileNameFld")]
		public string FileNameFld // File Name field name (for virtual file)
		{
			get 
			{ 
				return _FileNameFld; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FileNameFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FileNameFld = String.Empty;

		[XmlAttribute("FileTypeFld")]
		public string FileTypeFld // File Type field name (for virtual file type)
		{
			get 
			{ 
				return _FileTypeFld; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FileTypeFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FileTypeFld = String.Empty;

		[XmlAttribute("FileSizeFld")]
		public string FileSizeFld // File Size field name (for virtual file size)
		{
			get 
			{ 
				return _FileSizeFld; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FileSizeFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FileSizeFld = String.Empty;

		[XmlAttribute("ImageWidthFld")]
		public string ImageWidthFld // Image Width field name (for virtual image)
		{
			get 
			{ 
				return _ImageWidthFld; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_ImageWidthFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _ImageWidthFld = String.Empty;

		[XmlAttribute("ImageHeightFld")]
		public string ImageHeightFld // Image Height field name (for virtual image)
		{
			get 
			{ 
				return _ImageHeightFld;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_ImageHeightFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _ImageHeightFld = String.Empty;

		/// <summary>
		/// SetHtmlTag points it at the field's own name for binary types, so FldName must be set
		/// before LoadFldDefault runs.
		/// </summary>
		[XmlAttribute("FldHrefFld")]
		public string FldHrefFld // Href field name (for virtual image)
		{
			get 
			{ 
				return _FldHrefFld;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldHrefFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldHrefFld = String.Empty;

		[XmlAttribute("FldStrFunc")]
		public string FldStrFunc // Function accessor display value
		{
			get
			{
				return _FldStrFunc;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldStrFunc = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldStrFunc = String.Empty;

		[XmlIgnore]
		public bool FldUseDHTMLEditor // Use DHTML editor
		{
			get 
			{ 
				return _FldUseDHTMLEditor; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldUseDHTMLEditor = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldUseDHTMLEditor")]
		public string FldUseDHTMLEditor_Serialized
		{
			get
			{
				return FldUseDHTMLEditor ? "1" : "0";
			}
			set
			{
				FldUseDHTMLEditor = value == "1";
			}
		}

		private bool _FldUseDHTMLEditor = false;

		[XmlIgnore]
		public int FldMemoMaxLength // Maximum length for Memo fields (for dtabase that does not support Text data type)
		{
			get 
			{
				return _FldMemoMaxLength;
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldMemoMaxLength = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldMemoMaxLength")]
		public string FldMemoMaxLength_Serialized
		{
			get
			{
				return FldMemoMaxLength.ToString();
			}
			set
			{
				FldMemoMaxLength = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldMemoMaxLength = 0;

		[XmlIgnore]
		public int FldSelectSize // Height (pixels) for list boxes
		{
			get 
			{ 
				return _FldSelectSize; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSelectSize = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSelectSize")]
		public string FldSelectSize_Serialized
		{
			get
			{
				return FldSelectSize.ToString();
			}
			set
			{
				FldSelectSize = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldSelectSize = 0;

		[XmlIgnore]
		public bool FldSelectMultiple // Allow multiple selection in list boxes
		{
			get 
			{ 
				return _FldSelectMultiple; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSelectMultiple = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSelectMultiple")]
		public string FldSelectMultiple_Serialized
		{
			get
			{
				return FldSelectMultiple ? "1" : "0";
			}
			set
			{
				FldSelectMultiple = value == "1";
			}
		}

		private bool _FldSelectMultiple = false;

		[XmlAttribute("FldSelectFilter")]
		public string FldSelectFilter // Filter name for select list
		{
			get 
			{ 
				return _FldSelectFilter; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSelectFilter = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSelectFilter = String.Empty;

		/// <summary>
		/// The four FldParentSelect strings and the four FldSelectFilterFld strings are independent
		/// numbered slots. Nothing here checks that they are filled in order.
		/// </summary>
		[XmlAttribute("FldParentSelect")]
		public string FldParentSelect // Field name for parent index 1
		{
			get
			{
				return _FldParentSelect;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldParentSelect = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldParentSelect = String.Empty;

		[XmlAttribute("FldParentSelect2")]
		public string FldParentSelect2 // Field name for parent index 2
		{
			get
			{
				return _FldParentSelect2;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldParentSelect2 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldParentSelect2 = String.Empty;

		[XmlAttribute("FldParentSelect3")]
		public string FldParentSelect3 // Field name for parent index 3
		{
			get
			{
				return _FldParentSelect3;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldParentSelect3 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldParentSelect3 = String.Empty;

		[XmlAttribute("FldParentSelect4")]
		public string FldParentSelect4 // Field name for parent index 4
		{
			get
			{
				return _FldParentSelect4;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldParentSelect4 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldParentSelect4 = String.Empty;

		[XmlAttribute("FldSelectFilterFld")]
		public string FldSelectFilterFld // Field name for select filter 1
		{
			get
			{
				return _FldSelectFilterFld;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSelectFilterFld = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSelectFilterFld = String.Empty;

		[XmlAttribute("FldSelectFilterFld2")]
		public string FldSelectFilterFld2 // Field name for select filter 2
		{
			get
			{
				return _FldSelectFilterFld2;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSelectFilterFld2 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSelectFilterFld2 = String.Empty;

		[XmlAttribute("FldSelectFilterFld3")]
		public string FldSelectFilterFld3 // Field name for select filter 3
		{
			get
			{
				return _FldSelectFilterFld3;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSelectFilterFld3 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSelectFilterFld3 = String.Empty;

		[XmlAttribute("FldSelectFilterFld4")]
		public string FldSelectFilterFld4 // Field name for select filter 4
		{
			get
			{
				return _FldSelectFilterFld4;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSelectFilterFld4 = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSelectFilterFld4 = String.Empty;

		/// <summary>
		/// SetADOFldType fills FldQuoteS and FldQuoteE. Numeric and boolean types get empty quotes,
		/// text, GUID, date and binary types get a single quote, and the four listed date types get
		/// "#" on Access.
		/// </summary>
		[XmlAttribute("FldQuoteS")]
		public string FldQuoteS // For x_Fld.QuotedDbValue internal use
		{
			get 
			{ 
				return _FldQuoteS; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldQuoteS = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldQuoteS = String.Empty;

		[XmlAttribute("FldQuoteE")]
		public string FldQuoteE // For x_Fld.QuotedDbValue internal use
		{
			get 
			{ 
				return _FldQuoteE; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldQuoteE = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldQuoteE = String.Empty;

		[XmlAttribute("FldColumnWidth")]
		public string FldColumnWidth // Width in pixels (for List table column width)
		{
			get 
			{ 
				return _FldColumnWidth; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldColumnWidth = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldColumnWidth = String.Empty;

		[XmlIgnore]
		public bool FldColumnWrap // Wrap cell content (for List table column)
		{
			get 
			{ 
				return _FldColumnWrap; 
			} 
			set 
			{
				AGPVars.IsDirty = true;
				_FldColumnWrap = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldColumnWrap")]
		public string FldColumnWrap_Serialized
		{
			get
			{
				return FldColumnWrap ? "1" : "0";
			}
			set
			{
				FldColumnWrap = value == "1";
			}
		}
		
		/// <summary>
		/// Its initializer default of true is kept when the XML attribute is missing, and no method
		/// here changes it.
		/// </summary>
		private bool _FldColumnWrap = true;

		[XmlAttribute("FldAggregate")]
		public string FldAggregate // Aggregate (for List table column)
		{
			get 
			{ 
				return _FldAggregate; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldAggregate = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldAggregate = String.Empty;

		/// <summary>
		/// LoadFldDefault resets this and the other report and summary settings down to
		/// FldSummaryType to 0 or String.Empty.
		/// </summary>
		[XmlIgnore]
		public int FldGroupBy	// Group By (for Report)
		{
			get 
			{ 
				return _FldGroupBy; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldGroupBy = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldGroupBy")]
		public string FldGroupBy_Serialized
		{
			get
			{
				return FldGroupBy.ToString();
			}
			set
			{
				FldGroupBy = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldGroupBy = 0;

		[XmlAttribute("FldGroupByType")]
		public string FldGroupByType // Group by type, e.g. Value/Year/Quarter/Month for date result sets, Value/x for numeric result sets (Report)
		{
			get 
			{ 
				return _FldGroupByType; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldGroupByType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldGroupByType = String.Empty;

		[XmlIgnore]
		public long FldGroupByInterval // Group by interval, only used in Numeric result sets (Report)
		{
			get 
			{ 
				return _FldGroupByInterval; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldGroupByInterval = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldGroupByInterval")]
		public string FldGroupByInterval_Serialized
		{
			get
			{
				return FldGroupByInterval.ToString();
			}
			set
			{
				FldGroupByInterval = Convert.ToInt64(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private long _FldGroupByInterval = 0;

		[XmlIgnore]
		public int FldRowID	// Row ID (for Summary)
		{
			get 
			{ 
				return _FldRowID; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRowID = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRowID")]
		public string FldRowID_Serialized
		{
			get
			{
				return FldRowID.ToString();
			}
			set
			{
				FldRowID = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldRowID = 0;

		[XmlIgnore]
		public int FldColumnID // Column ID (for Summary)
		{
			get 
			{ 
				return _FldColumnID; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldColumnID = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldColumnID")]
		public string FldColumnID_Serialized
		{
			get
			{
				return FldColumnID.ToString();
			}
			set
			{
				FldColumnID = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldColumnID = 0;

		[XmlAttribute("FldColumnDateType")]
		public string FldColumnDateType // Column date type, e.g. Value/Year/Quarter/Month (for Summary)
		{
			get 
			{ 
				return _FldColumnDateType; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldColumnDateType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldColumnDateType = String.Empty;

		[XmlIgnore]
		public bool FldColumnDateSelect	// allow user to select date type (for Summary)
		{
			get 
			{ 
				return _FldColumnDateSelect; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldColumnDateSelect = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldColumnDateSelect")]
		public string FldColumnDateSelect_Serialized
		{
			get
			{
				return FldColumnDateSelect ? "1" : "0";
			}
			set
			{
				FldColumnDateSelect = value == "1";
			}
		}

		private bool _FldColumnDateSelect = false;

		[XmlIgnore]
		public int FldSummaryID // Summary ID (for Summary)
		{
			get 
			{ 
				return _FldSummaryID; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSummaryID = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSummaryID")]
		public string FldSummaryID_Serialized
		{
			get
			{
				return FldSummaryID.ToString();
			}
			set
			{
				FldSummaryID = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldSummaryID = 0;

		[XmlAttribute("FldSummaryType")]
		public string FldSummaryType // Summary type, e.g. = (equal)/> (greater than)/< (less than)/Sum (summary) (for Summary)
		{
			get 
			{ 
				return _FldSummaryType; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldSummaryType = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldSummaryType = String.Empty;

		[XmlAttribute("FldFilterName")]
		public string FldFilterName // Filter name (for assigned filter)
		{
			get 
			{ 
				return _FldFilterName; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldFilterName = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldFilterName = String.Empty;

		[XmlIgnore]
		public bool FldUseRange	// True if field use default date range (for filter)
		{
			get 
			{ 
				return _FldUseRange; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldUseRange = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldUseRange")]
		public string FldUseRange_Serialized
		{
			get
			{
				return FldUseRange ? "1" : "0";
			}
			set
			{
				FldUseRange = value == "1";
			}
		}

		private bool _FldUseRange = false;

		[XmlIgnore]
		public bool FldUserIDSelect // True if field to be selected in filter
		{
			get 
			{ 
				return _FldUserIDSelect; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldUserIDSelect = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldUserIDSelect")]
		public string FldUserIDSelect_Serialized
		{
			get
			{
				return FldUserIDSelect ? "1" : "0";
			}
			set
			{
				FldUserIDSelect = value == "1";
			}
		}

		private bool _FldUserIDSelect = false;

		/// <summary>
		/// LoadFldDefault resets FldOrderBy to 0 and FldOrder to String.Empty.
		/// </summary>
		[XmlIgnore]
		public int FldOrderBy // Sort order seqeunce no
		{
			get 
			{ 
				return _FldOrderBy; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldOrderBy = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldOrderBy")]
		public string FldOrderBy_Serialized
		{
			get
			{
				return FldOrderBy.ToString();
			}
			set
			{
				FldOrderBy = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldOrderBy = 0;

		[XmlAttribute("FldOrder")]
		public string FldOrder // Sort order: ASC/DESC
		{
			get 
			{ 
				return _FldOrder; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldOrder = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldOrder = String.Empty;

		[XmlIgnore]
		public bool FldGroupByShowSummary // Show summary in group by break
		{
			get 
			{ 
				return _FldGroupByShowSummary; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldGroupByShowSummary = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldGroupByShowSummary")]
		public string FldGroupByShowSummary_Serialized
		{
			get
			{
				return FldGroupByShowSummary ? "1" : "0";
			}
			set
			{
				FldGroupByShowSummary = value == "1";
			}
		}

		private bool _FldGroupByShowSummary = false;

		/// <summary>
		/// The FldRptAgg flags and FldRptSkipNull are only stored; nothing in this class sets or
		/// reads them.
		/// </summary>
		[XmlIgnore]
		public bool FldRptAggSum	// Add Sum (Report)
		{
			get 
			{ 
				return _FldRptAggSum; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRptAggSum = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRptAggSum")]
		public string FldRptAggSum_Serialized
		{
			get
			{
				return FldRptAggSum ? "1" : "0";
			}
			set
			{
				FldRptAggSum = value == "1";
			}
		}

		private bool _FldRptAggSum = false;

		[XmlIgnore]
		public bool FldRptAggAvg // Add Avg (Report)
		{
			get 
			{ 
				return _FldRptAggAvg; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRptAggAvg = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRptAggAvg")]
		public string FldRptAggAvg_Serialized
		{
			get
			{
				return FldRptAggAvg ? "1" : "0";
			}
			set
			{
				FldRptAggAvg = value == "1";
			}
		}

		private bool _FldRptAggAvg = false;

		[XmlIgnore]
		public bool FldRptAggMin // Add Min (Report)
		{
			get 
			{ 
				return _FldRptAggMin; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRptAggMin = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRptAggMin")]
		public string FldRptAggMin_Serialized
		{
			get
			{
				return FldRptAggMin ? "1" : "0";
			}
			set
			{
				FldRptAggMin = value == "1";
			}
		}

		private bool _FldRptAggMin = false;

		[XmlIgnore]
		public bool FldRptAggMax // Add Max (Report)
		{
			get 
			{ 
				return _FldRptAggMax; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRptAggMax = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRptAggMax")]
		public string FldRptAggMax_Serialized
		{
			get
			{
				return FldRptAggMax ? "1" : "0";
			}
			set
			{
				FldRptAggMax = value == "1";
			}
		}

		private bool _FldRptAggMax = false;

		[XmlIgnore]
		public bool FldRptAggCnt // Add Cnt (Report)
		{
			get 
			{ 
				return _FldRptAggCnt; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRptAggCnt = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRptAggCnt")]
		public string FldRptAggCnt_Serialized
		{
			get
			{
				return FldRptAggCnt ? "1" : "0";
			}
			set
			{
				FldRptAggCnt = value == "1";
			}
		}

		private bool _FldRptAggCnt = false;

		[XmlIgnore]
		public bool FldRptSkipNull // Skip calculate summary if value is Null/empty (Report)
		{
			get 
			{ 
				return _FldRptSkipNull;
			} 
			set 
			{
				AGPVars.IsDirty = true;
				_FldRptSkipNull = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRptSkipNull")]
		public string FldRptSkipNull_Serialized
		{
			get
			{
				return FldRptSkipNull ? "1" : "0";
			}
			set
			{
				FldRptSkipNull = value == "1";
			}
		}

		private bool _FldRptSkipNull = false;

		[XmlIgnore]
		public int FldRepeatColumns // Repeat header row for no. of columns (Report) or vertical 
		{
			get 
			{ 
				return _FldRepeatColumns; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldRepeatColumns = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldRepeatColumns")]
		public string FldRepeatColumns_Serialized
		{
			get
			{
				return FldRepeatColumns.ToString();
			}
			set
			{
				FldRepeatColumns = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		/// <summary>
		/// The initializer value of 5 applies only until LoadFldDefault runs, which replaces it
		/// with AGPVars.PROJ.RepeatColumns.
		/// </summary>
		private int _FldRepeatColumns = 5;

		[XmlAttribute("FldUploadPath")]
		public string FldUploadPath // Relative path to upload directory
		{
			get 
			{ 
				return _FldUploadPath; 
			} 
			set 
			{ 
				AGPVars.IsDirty = true;
				_FldUploadPath = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldUploadPath = String.Empty;

		[XmlIgnore]
		public int FldResizeInterpolation // Interpolation mode to use when resizing uploaded image to thumbnails
		{
			get
			{
				return _FldResizeInterpolation;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldResizeInterpolation = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldResizeInterpolation")]
		public string FldResizeInterpolation_Serialized
		{
			get
			{
				return FldResizeInterpolation.ToString();
			}
			set
			{
				FldResizeInterpolation = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldResizeInterpolation = 0;

		[XmlIgnore]
		public bool FldSelectForceSelection // Force Selection in list boxes
		{
			get
			{
				return _FldSelectForceSelection;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldSelectForceSelection = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldSelectForceSelection")]
		public string FldSelectForceSelection_Serialized
		{
			get
			{
				return FldSelectForceSelection ? "1" : "0";
			}
			set
			{
				FldSelectForceSelection = value == "1";
			}
		}

		private bool _FldSelectForceSelection = false;

		[XmlIgnore]
		public bool FldMemoCRLFReplace // Replace CR LF with <br> in Memo fields for View Page
		{
			get
			{
				return _FldMemoCRLFReplace;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldMemoCRLFReplace = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldMemoCRLFReplace")]
		public string FldMemoCRLFReplace_Serialized
		{
			get
			{
				return FldMemoCRLFReplace ? "1" : "0";
			}
			set
			{
				FldMemoCRLFReplace = value == "1";
			}
		}

		private bool _FldMemoCRLFReplace = false;

		[XmlAttribute("FldViewTemplate")]
		public string FldViewTemplate // View Template
		{
			get
			{
				return _FldViewTemplate;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldViewTemplate = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldViewTemplate = String.Empty;

		[XmlAttribute("FldEditTemplate")]
		public string FldEditTemplate // Edit Template
		{
			get
			{
				return _FldEditTemplate;	
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldEditTemplate = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldEditTemplate = String.Empty;

		[XmlIgnore]
		public bool FldDrillParameter // Forward Parameter
		{
			get
			{
				return _FldDrillParameter;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDrillParameter = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldDrillParameter")]
		public string FldDrillParameter_Serialized
		{
			get
			{
				return FldDrillParameter ? "1" : "0";
			}
			set
			{
				FldDrillParameter = value == "1";
			}
		}

		private bool _FldDrillParameter = false;

		[XmlAttribute("FldDrillTable")]
		public string FldDrillTable // Drill-down Target Table
		{
			get
			{
				return _FldDrillTable;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDrillTable = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDrillTable = String.Empty;

		[XmlAttribute("FldDrillSourceFields")]
		public string FldDrillSourceFields // Drill-down Source Fields
		{
			get
			{
				return _FldDrillSourceFields;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDrillSourceFields = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDrillSourceFields = String.Empty;

		[XmlAttribute("FldDrillTargetFields")]
		public string FldDrillTargetFields // Drill-down Target Fields
		{
			get
			{
				return _FldDrillTargetFields;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDrillTargetFields = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldDrillTargetFields = String.Empty;

		[XmlAttribute("FldOptionTemplate")]
		public string FldOptionTemplate // Option Template
		{
			get
			{	
				return _FldOptionTemplate;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldOptionTemplate = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}

		private string _FldOptionTemplate = String.Empty;

		[XmlIgnore]
		public bool FldDropdown // Drop-down Search
		{
			get
			{
				return _FldDropdown;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDropdown = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldDropdown")]
		public string FldDropdown_Serialized
		{
			get
			{
				return FldDropdown ? "1" : "0";
			}
			set
			{
				FldDropdown = value == "1";
			}
		}

		private bool _FldDropdown = false;

		[XmlIgnore]
		public int FldDropdownWidth // Width for Drop-down
		{
			get
			{
				return _FldDropdownWidth;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDropdownWidth = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldDropdownWidth")]
		public string FldDropdownWidth_Serialized
		{
			get
			{
				return FldDropdownWidth.ToString();
			}
			set
			{
				FldDropdownWidth = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldDropdownWidth = 0;

		[XmlIgnore]
		public int FldDropdownHeight // Height: Drop-down List box
		{
			get
			{
				return _FldDropdownHeight;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldDropdownHeight = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldDropdownHeight")]
		public string FldDropdownHeight_Serialized
		{
			get
			{
				return FldDropdownHeight.ToString();
			}
			set
			{
				FldDropdownHeight = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldDropdownHeight = 0;

		[XmlIgnore]
		public bool FldModalLookup // Modaldialog Items Lookup
		{
			get
			{
				return _FldModalLookup;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldModalLookup = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldModalLookup")]
		public string FldModalLookup_Serialized
		{
			get
			{
				return FldModalLookup ? "1" : "0";
			}
			set
			{
				FldModalLookup = value == "1";
			}
		}

		private bool _FldModalLookup = false;

		[XmlIgnore]
		public int FldModalLookupPageSize // Modaldialog No. of Rows Per Page
		{
			get
			{
				return _FldModalLookupPageSize;
			}
			set
			{
				AGPVars.IsDirty = true;
				_FldModalLookupPageSize = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute("FldModalLookupPageSize")]
		public string FldModalLookupPageSize_Serialized
		{
			get
			{
				return FldModalLookupPageSize.ToString();
			}
			set
			{
				FldModalLookupPageSize = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0");
			}
		}

		private int _FldModalLookupPageSize = 0;

		//==== Util property start

		public object GetV(string Name)
		{
			// Looks up a public property by its exact, case-sensitive C# name and returns its
			// boxed value. GetV("FldSize") returns a boxed long, while GetV("NoSuch") returns
			// String.Empty, which cannot be told apart from an empty string property. A null Name
			// makes GetProperty throw ArgumentNullException.
			PropertyInfo pi = this.GetType().GetProperty(Name);
			if (pi != null)
				return pi.GetValue(this, null);
			else
				return String.Empty;
		}

		/// <summary>
		/// Returns true only when the property exists and the assignment succeeds.
		/// Convert.ChangeType adapts Value to the property type. SetV("FldSize", "120") stores 120
		/// and returns true, and SetV("FldList", "True") works. SetV("FldSize", "abc") and
		/// SetV("FldList", "1") fail conversion and return false, and so does assigning the
		/// get-only FldParm.
		/// </summary>
		public bool SetV(string Name, object Value)
		{
			PropertyInfo pi = this.GetType().GetProperty(Name);
			if (pi != null)
			{
				try
				{
					// Conversion happens before the setter runs, so a value that cannot convert
					// leaves both the property and AGPVars.IsDirty untouched. A null Value fails
					// for bool, int and long properties. For a string property, null passes
					// through and the setter stores String.Empty.
					pi.SetValue(this, Convert.ChangeType(Value, pi.PropertyType), null);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			else
				return false;
		}

		//==== Util property end

		//==== Constructor start
		internal AGPField()	// constructor
		{
			// Registry defaults are applied before any other code touches the instance.
			// LoadFld_ewDB and LoadFldDefault overwrite every property they assign, so only the
			// properties those methods leave alone keep the registry value.
			this.LoadDefault();
		}
		//==== Constructor end

		//==== Load default
		private void LoadDefault()
		{
			// LoadDefault set 'this' from the registry settings section
			RegistryKey key = Registry.CurrentUser;
			// Reads the Field subkey under the settings section named by
			// common.reg_Section_Settings in HKEY_CURRENT_USER, opened read-only. A missing subkey
			// means no defaults are applied.
			string ext = common.reg_Section_Settings + "\\Field";
			RegistryKey sub = key.OpenSubKey(ext);	// read based on section key
			if (sub != null)
			{
				// Each registry value name is treated as a property name, so a value called
				// FldSort sets FldSort. GetProperty is case-sensitive, so names must match the C#
				// names exactly. Names that match no public property are skipped silently.
				string[] subnames = sub.GetValueNames();
				foreach (string name in subnames)
				{
					RegistryValueKind vt = sub.GetValueKind(name);
					object val = sub.GetValue(name);
					
					PropertyInfo pi = this.GetType().GetProperty(name);
					if (pi != null)
					{
						try
						{
							// Conversion follows the property type. For bool, a DWORD 0 or 1 maps
							// to false or true, while a string value must read "True" or "False".
							// Int and long also go through Convert. Any other type, including
							// string, receives the raw registry object, and SetValue throws
							// ArgumentException if that object's type does not match, such as a
							// DWORD for a string property.
							if (pi.PropertyType == typeof(Boolean))
								pi.SetValue(this, Convert.ToBoolean(val), null);
							else if (pi.PropertyType == typeof(int))
								pi.SetValue(this, Convert.ToInt32(val), null);
							else if (pi.PropertyType == typeof(long))
								pi.SetValue(this, Convert.ToInt64(val), null);
							else
								pi.SetValue(this, val, null);
						}
						catch (Exception ex)
						{
							// Any failure propagates, so one bad registry value makes the
							// constructor throw and no AGPField is created.
							throw ex;
						}
					}
				}
				sub.Close();
			}
		}

		// *** [BEGIN: Copied from AGPTable.cs ***

		//==== Load Field from x_DB.FldName
		public void LoadFld_ewDB(Object Fld)
		{
			// The argument must be an ewsqlx2.ewSQLField. Any other object throws
			// InvalidCastException before any property is changed.
			ewsqlx2.ewSQLField fld = (ewsqlx2.ewSQLField)Fld;
			this.FldIsPrimaryKey = fld.IsPrimaryKey;
			// Set early so FldVar exists, so SetHtmlTag can copy the name into FldHrefFld, and so
			// LoadFldDefault can derive a caption from it.
			this.FldName = fld.Name;
			// Set before SetADOFldType, which looks up a type name only when this one is empty, so
			// the database's own name is kept.
			this.FldTypeName = fld.DataTypeName;
			this.NativeDataType = fld.NativeDataType;
			// Enum and set columns are treated as supported wide-character text. FldType is forced
			// to adVarWChar, and SetADOFldType then gives them single-quote quoting. Other columns
			// take their ADO type, which may leave FldSupport false through the default branch of
			// SetADOFldType.
			if (fld.IsEnum || fld.IsSet) // For enabled this, must also do rest of this.FldTagValues block
			{
				this.FldType = (int)AGPVars.DataTypeEnum.adVarWChar;
				this.FldSupport = true; 
				this.SetADOFldType(this.FldType, 0);
			}
			else
			{
				this.SetADOFldType(fld.ADODataType, 0);
			}
			// Size, flags, caption and attributes are copied before LoadFldDefault because its
			// defaults read FldSize, FldAutoIncrement, FldAttribute and FldCaption.
			this.FldSize = fld.Size;
			this.FldZeroLen = fld.AllowZeroLength;
			this.FldReq = fld.Required;
			this.FldUniqueIdx = fld.Unique;
			this.FldCaption = fld.Caption;
			this.FldAutoIncrement = fld.AutoIncrement;
			this.FldAttribute = fld.ADOAttributes;
			// The enum or set value list must be in FldTagValues before LoadFldDefault, whose
			// LoadFldDataTypeDefault step parses it to choose RADIO or CHECKBOX.
			if (fld.IsEnum || fld.IsSet) // For enabled this, must also do rest of this.FldTagValues block above
				this.FldTagValues = fld.FieldTagValues;
			// Runs last so that every default sees the copied column settings.
			this.LoadFldDefault();
		}

		private void SetUpFldSearch()
		{
			// Unconditionally clears FldSearch. Because LoadFldDefault calls it after the type
			// defaults, no field leaves LoadFldDefault with FldSearch on.
			FldSearch = false;
		}

		private void SetUpBasicSearch()
		{
			// Basic search is enabled only for supported character types shown as a free-text
			// input. A supported adVarWChar field with tag TEXT gets true, the same field shown as
			// RADIO gets false, and any numeric, date or binary field gets false.
			if ( ((FldType == (int)AGPVars.DataTypeEnum.adLongVarChar) ||
			      (FldType == (int)AGPVars.DataTypeEnum.adLongVarWChar) ||
			      (FldType == (int)AGPVars.DataTypeEnum.adVarChar) ||
			      (FldType == (int)AGPVars.DataTypeEnum.adVarWChar) ||
			      (FldType == (int)AGPVars.DataTypeEnum.adChar) ||
			      (FldType == (int)AGPVars.DataTypeEnum.adWChar)) &&
			     (FldSupport) )
			{
				// The comparison is case-sensitive, so a tag stored as "select" would not count as
				// SELECT and would enable basic search.
				if ((FldHtmlTag == "SELECT") || 
			        (FldHtmlTag == "RADIO") || 
			        (FldHtmlTag == "CHECKBOX")) {
				    FldBasicSearch = false;
				} else {
					FldBasicSearch = true;
				}
			}
			else
			{
				FldBasicSearch = false;
			}
		}

		/// <summary>
		/// Resets display, search, report and summary settings to fixed values, then derives the
		/// rest from FldSupport, FldType, FldAutoIncrement and FldAttribute. Step order matters:
		/// the fixed resets come first so the type-specific helpers can overwrite them.
		/// SetUpBasicSearch runs last because it reads the HTML tag those helpers choose.
		/// </summary>
		public void LoadFldDefault()
		{
			// *** Load default values ***

			this.FldFmtType = "None";
			// These three options all get the same default of -2.
			this.FldIncLeadDigit = -2;
			this.FldUseParen = -2;
			this.FldGpDigits = -2;
			this.FldSelectType = "Values";
			this.FldViewTag = "FORMATTED TEXT";
			this.FldTagAPrefix = "None";
			this.FldRequired = false;
			this.FldPopCalendar = false;
			this.FldHtmlTagReadOnly = false;
			this.FldSrchOpr2 = String.Empty;
			this.FldOrderBy = 0;
			this.FldOrder = String.Empty;
			this.FldGroupBy = 0;
			this.FldGroupByType = String.Empty;
			this.FldGroupByInterval = 0;
			this.FldRowID = 0;
			this.FldColumnID = 0;
			this.FldColumnDateType = String.Empty;
			this.FldColumnDateSelect = false;
			this.FldSummaryID = 0;
			this.FldSummaryType = String.Empty;
			// Must follow the data type setup, since it copies FldSupport as it currently stands;
			// an unsupported field starts with generation off.
			this.FldGenerate = this.FldSupport;
			
			// A supported field is listed unless its type is long text or binary. A supported
			// adInteger field gets FldList true, a supported adLongVarWChar field gets false, and
			// any unsupported field gets false.
			if ((this.FldSupport) && (FldType != (int)AGPVars.DataTypeEnum.adLongVarWChar) && 
				(FldType != (int)AGPVars.DataTypeEnum.adLongVarChar) && 
			    (FldType != (int)AGPVars.DataTypeEnum.adLongVarBinary) &&	
			    (FldType != (int)AGPVars.DataTypeEnum.adVarBinary)
			   )
				this.FldList = true;
			else
				this.FldList = false;

			// Normal driver

			this.FldEdit = this.FldSupport;
			// Auto-increment columns get no Add input; other fields follow FldSupport.
			if (FldAutoIncrement) {
				this.FldAdd = false;
			} else {
				this.FldAdd = this.FldSupport;
			}

			// SQL Server driver

			if (AGPVars.CurrentDBMSType == (int)AGPTables.DBMSTypeEnum.dbmsMsSql)
			{
				// On SQL Server, the add and edit flags set above survive only when the column is
				// auto-increment or FldAttribute has bit 8 or bit 4 set; otherwise both are turned
				// off. For example, FldAttribute 12 keeps them and FldAttribute 2 clears them.
				if ((FldAutoIncrement) || ((FldAttribute & 8) == 8) || ((FldAttribute & 4) == 4))
				{
				}
				else
				{
					FldAdd = false;
					FldEdit = false;
				}
			}

			// View follows FldSupport and is not affected by the SQL Server test above.
			this.FldView = this.FldSupport;

			// Load field char/number type defaults here
			this.LoadFldDataTypeDefault();

			// These run after LoadFldDataTypeDefault because SetUpBasicSearch reads the FldHtmlTag
			// chosen there, including the RADIO or CHECKBOX override for enum and set columns.
			this.SetUpFldSearch();
			this.SetUpBasicSearch();

			// Keeps a caption supplied by the column description or an earlier assignment and
			// fills only an empty one.
			if (String.IsNullOrEmpty(this.FldCaption))
				this.FldCaption = common.caption(this.FldName);
			
			// Overwrites the initializer default of 5 with the project-wide setting. AGPVars.PROJ
			// must not be null here, or this line throws NullReferenceException.
			this.FldRepeatColumns = AGPVars.PROJ.RepeatColumns;
		}

		/// <summary>
		/// Applies type-driven defaults. It clears every display and search flag for unsupported
		/// fields, then picks the HTML control, validation type and search operator, and finally
		/// overrides the control for native enum and set columns. LoadFldDefault calls it after its
		/// fixed resets so that its choices survive.
		/// </summary>
		public void LoadFldDataTypeDefault()
		{
			if (!this.FldSupport)
			{ // Not supported
				this.FldGenerate = false;
				this.FldList = false;
				this.FldView = false;
				this.FldAdd = false;
				this.FldEdit = false;
				this.FldBasicSearch = false;
				this.FldExtendedBasicSearch = false;
				this.FldSearch = false;
			}

			// SetHtmlTag runs before the enum and set checks below, so those checks have the final
			// say on FldHtmlTag.
			SetHtmlTag();
			SetJSValidate();

			SetFldSrchOpr(); // Set FldSrchOpr

			// A native enum column becomes RADIO. It becomes CHECKBOX instead when its value list
			// has exactly two entries whose first items form a Y/N, y/n or 1/0 pair.
			if (NativeDataType == 247) { // Native enum type
				FldHtmlTag = "RADIO";
				if (!String.IsNullOrEmpty(FldTagValues)) {
					// Because of RemoveEmptyEntries, "a,b||c,d" still yields two parts. A list
					// with one entry, or with three or more non-empty entries, keeps RADIO.
					String[] parts = FldTagValues.Split(new String[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == 2) {
						string[] tag1 = parts[0].Split(new String[] {","}, StringSplitOptions.RemoveEmptyEntries);
						string[] tag2 = parts[1].Split(new String[] {","}, StringSplitOptions.RemoveEmptyEntries);
						// Each entry must split on commas into exactly two items. An item that
						// itself contains a comma changes the count and keeps RADIO.
						if (tag1.Length == 2 && tag2.Length == 2) {
							// Only the first item of each entry is compared, after passing through
							// AGPVars.doublequote with 0 as its second argument.
							string val1 = AGPVars.doublequote(tag1[0], 0);
							string val2 = AGPVars.doublequote(tag2[0], 0);
							// Each pair is matched exactly and case-sensitively: Y with N, y with
							// n, or 1 with 0, in either order. A mixed pair such as Y with n keeps
							// RADIO.
							if ((val1 == "Y" && val2 == "N") || (val1 == "N" && val2 == "Y") || (val1 == "y" && val2 == "n") || (val1 == "n" && val2 == "y") || 
								(val1 == "1" && val2 == "0") || (val1 == "0" && val2 == "1"))
								FldHtmlTag = "CHECKBOX";
						}
					}
				}
			} else if (NativeDataType == 248) { // Native set type
				// Native set columns always get CHECKBOX without their value list being inspected.
				FldHtmlTag = "CHECKBOX";
			}
		}

		/// <summary>
		/// Chooses the input control and its size from FldType for every field that is not
		/// auto-increment. Each branch writes only its own settings, so values it does not touch,
		/// such as FldTagCols on a TEXT field, keep whatever they held before.
		/// </summary>
		private void SetHtmlTag()
		{
			if (!this.FldAutoIncrement) // Not autoincrement
			{
				switch (this.FldType)
				{
					// Boolean fields become a two-option radio list whose FldTagValues replaces
					// any earlier list. Access gets True/False values and other databases get 1/0.
					case (int)AGPVars.DataTypeEnum.adBoolean: 
						FldHtmlTag = "RADIO";
						if (AGPVars.CurrentDBMSType == (int)AGPTables.DBMSTypeEnum.dbmsAccess)
							FldTagValues = "\"True\",\"True\"|\"False\",\"False\"";
						else
							FldTagValues = "\"1\",\"1\"|\"0\",\"0\"";
						break;
					// Long text types get a multi-line area of 35 columns by 4 rows.
					case (int)AGPVars.DataTypeEnum.adLongVarChar:
					case (int)AGPVars.DataTypeEnum.adLongVarWChar: 
					case (int)AGPVars.DataTypeEnum.adPropVariant: 
						FldHtmlTag = "TEXTAREA"; 
						FldTagCols = 35;
						FldTagRows = 4;
						break;
					case (int)AGPVars.DataTypeEnum.adChar: 
					case (int)AGPVars.DataTypeEnum.adWChar: 
					case (int)AGPVars.DataTypeEnum.adVarChar: 
					case (int)AGPVars.DataTypeEnum.adVarWChar: 
						FldHtmlTag = "TEXT"; // Type="TEXT"
						FldTagSize = 30;
						// The input's maximum length follows the column size, so FldSize must
						// already be set; a column of size 50 gets FldTagMaxLength 50.
						FldTagMaxLength = FldSize;
						break;
					// Date types stay plain text inputs but switch the format type to Date/Time,
					// replacing the "None" set by LoadFldDefault.
					case (int)AGPVars.DataTypeEnum.adDate:
					case (int)AGPVars.DataTypeEnum.adDBDate: 
					case (int)AGPVars.DataTypeEnum.adDBTimeStamp: 
					case (int)AGPVars.DataTypeEnum.adDBTimeStampOffset: 
						FldHtmlTag = "TEXT"; // Type="TEXT"
						FldFmtType = "Date/Time";
						break;
					case (int)AGPVars.DataTypeEnum.adDBTime: 
					case (int)AGPVars.DataTypeEnum.adDBTime2: 
						FldHtmlTag = "TEXT"; // Type="TEXT"
						FldFmtType = "Date/Time";
						FldDtFormat = 4; // "H:mm" = 24-hour noLeadZero
						break;
					// 38 characters fit a GUID written with dashes and surrounding braces.
					case (int)AGPVars.DataTypeEnum.adGUID: 
						FldHtmlTag = "TEXT"; // Type="TEXT"
						FldTagSize = 38; // Include dashes
						FldTagMaxLength = 38; // Include dashes
						break;
					// Binary fields get a file upload input, are shown as an image, and link to
					// their own column through FldHrefFld.
					case (int)AGPVars.DataTypeEnum.adVarBinary:
					case (int)AGPVars.DataTypeEnum.adLongVarBinary:
						FldHtmlTag = "FILE"; // Type="FILE"
						FldViewTag = "IMAGE"; // Type="IMAGE" in view page
						FldTagSize = 30;
						FldHrefFld = FldName;
						break;
					// Any other type, including the numeric ones, gets a plain 30-character text
					// input.
					default:
						FldHtmlTag = "TEXT"; // Type="TEXT"
						FldTagSize = 30;
						break;
				}
			}
			else
			{
				// Auto-increment fields skip every branch above, so their size, format and value
				// list stay as they were.
				this.FldHtmlTag = String.Empty; // default to Read-Only for autoincrement
			}
		}

		/// <summary>
		/// Maps FldType to the validation keyword in FldValidate. There is no default branch, so
		/// text, boolean, binary and any unlisted type keep their previous FldValidate, which
		/// starts as String.Empty.
		/// </summary>
		private void SetJSValidate()
		{
			switch (FldType)
			{
				case (int)AGPVars.DataTypeEnum.adSmallInt:
				case (int)AGPVars.DataTypeEnum.adInteger:
				case (int)AGPVars.DataTypeEnum.adUnsignedTinyInt:
				case (int)AGPVars.DataTypeEnum.adUnsignedSmallInt:
				case (int)AGPVars.DataTypeEnum.adUnsignedInt:
				case (int)AGPVars.DataTypeEnum.adUnsignedBigInt:
				case (int)AGPVars.DataTypeEnum.adBigInt:
				case (int)AGPVars.DataTypeEnum.adTinyInt:
					FldValidate = "INTEGER";
					break;
				case (int)AGPVars.DataTypeEnum.adSingle: // Float
				case (int)AGPVars.DataTypeEnum.adDouble:
				case (int)AGPVars.DataTypeEnum.adCurrency:
				case (int)AGPVars.DataTypeEnum.adDecimal:
				case (int)AGPVars.DataTypeEnum.adNumeric:
					FldValidate = "FLOAT";
					break;
				case (int)AGPVars.DataTypeEnum.adDate: // Date
				case (int)AGPVars.DataTypeEnum.adDBDate:
				case (int)AGPVars.DataTypeEnum.adDBTimeStamp:
				case (int)AGPVars.DataTypeEnum.adDBTimeStampOffset:
					FldValidate = "DATE";
					break;
				case (int)AGPVars.DataTypeEnum.adDBTime: // Time
				case (int)AGPVars.DataTypeEnum.adDBTime2:
					FldValidate = "TIME";
					break;
				case (int)AGPVars.DataTypeEnum.adGUID:
					FldValidate = "GUID";
					break;
			}
		}

		/// <summary>
		/// Native enum and set columns always compare with "=". The character types listed below
		/// use "LIKE", and every other type, whether listed or not, ends up with "=".
		/// </summary>
		private void SetFldSrchOpr()
		{
			if (NativeDataType == 247 || NativeDataType == 248) { // Native enum or set type
				FldSrchOpr = "=";
			} else {
				switch (FldType)
				{
					case (int)AGPVars.DataTypeEnum.adSmallInt:
					case (int)AGPVars.DataTypeEnum.adInteger:
					case (int)AGPVars.DataTypeEnum.adBigInt:
					case (int)AGPVars.DataTypeEnum.adTinyInt:
					case (int)AGPVars.DataTypeEnum.adSingle:
					case (int)AGPVars.DataTypeEnum.adDouble:
					case (int)AGPVars.DataTypeEnum.adCurrency:
					case (int)AGPVars.DataTypeEnum.adDecimal:
					case (int)AGPVars.DataTypeEnum.adNumeric:
					case (int)AGPVars.DataTypeEnum.adVarNumeric:
					case (int)AGPVars.DataTypeEnum.adUnsignedTinyInt:
					case (int)AGPVars.DataTypeEnum.adUnsignedSmallInt:
					case (int)AGPVars.DataTypeEnum.adUnsignedInt:
					case (int)AGPVars.DataTypeEnum.adUnsignedBigInt:
						this.FldSrchOpr = "=";
						break;
					case (int)AGPVars.DataTypeEnum.adBoolean:
						this.FldSrchOpr = "=";
						break;
					// adGUID is not in this list, so GUID fields search with "=" through the
					// default branch.
					case (int)AGPVars.DataTypeEnum.adLongVarChar:
					case (int)AGPVars.DataTypeEnum.adLongVarWChar:
					case (int)AGPVars.DataTypeEnum.adVarWChar:
					case (int)AGPVars.DataTypeEnum.adBSTR:
					case (int)AGPVars.DataTypeEnum.adChar:
					case (int)AGPVars.DataTypeEnum.adWChar:
					case (int)AGPVars.DataTypeEnum.adVarChar:
						this.FldSrchOpr = "LIKE";
						break;
					case (int)AGPVars.DataTypeEnum.adDate:
					case (int)AGPVars.DataTypeEnum.adDBDate:
					case (int)AGPVars.DataTypeEnum.adDBTime:
					case (int)AGPVars.DataTypeEnum.adDBTimeStamp:
					case (int)AGPVars.DataTypeEnum.adDBTimeStampOffset:
						this.FldSrchOpr = "=";
						break;
					default:
						this.FldSrchOpr = "="; // default
						break;
				}
			}
		}

		/// <summary>
		/// Stores the ADO type, fills FldTypeName only when it is empty, and decides FldSupport and
		/// the SQL quote characters for the type. iPrecision is used only for the type-name lookup.
		/// Types outside the listed cases are marked unsupported and keep their previous quote
		/// characters.
		/// </summary>
		private void SetADOFldType(int iFldType, int iPrecision)
		{
			// Set first because the helpers that LoadFldDefault calls later read FldType, not
			// iFldType.
			this.FldType = iFldType;
			if (String.IsNullOrEmpty(this.FldTypeName))
				this.FldTypeName = common.GetFldTypeName(iFldType, iPrecision);
			switch (iFldType)
			{
				case (int)AGPVars.DataTypeEnum.adSmallInt:
				case (int)AGPVars.DataTypeEnum.adInteger:
				case (int)AGPVars.DataTypeEnum.adSingle:
				case (int)AGPVars.DataTypeEnum.adDouble:
				case (int)AGPVars.DataTypeEnum.adCurrency:
				case (int)AGPVars.DataTypeEnum.adBoolean:
				case (int)AGPVars.DataTypeEnum.adDecimal:
				case (int)AGPVars.DataTypeEnum.adNumeric:
				case (int)AGPVars.DataTypeEnum.adVarNumeric:
				case (int)AGPVars.DataTypeEnum.adUnsignedTinyInt:
				case (int)AGPVars.DataTypeEnum.adUnsignedSmallInt:
				case (int)AGPVars.DataTypeEnum.adUnsignedInt:
				case (int)AGPVars.DataTypeEnum.adUnsignedBigInt:
				case (int)AGPVars.DataTypeEnum.adBigInt:
				case (int)AGPVars.DataTypeEnum.adTinyInt:
					// Numeric and boolean values are written without quotes.
					this.FldSupport = true;
					this.FldQuoteS = String.Empty;
					this.FldQuoteE = String.Empty;
					break;
				case (int)AGPVars.DataTypeEnum.adLongVarChar:
				case (int)AGPVars.DataTypeEnum.adLongVarWChar:
				case (int)AGPVars.DataTypeEnum.adBSTR:
				case (int)AGPVars.DataTypeEnum.adChar:
				case (int)AGPVars.DataTypeEnum.adWChar:
				case (int)AGPVars.DataTypeEnum.adVarChar:
				case (int)AGPVars.DataTypeEnum.adVarWChar:
				case (int)AGPVars.DataTypeEnum.adGUID:
				case (int)AGPVars.DataTypeEnum.adDate:
				case (int)AGPVars.DataTypeEnum.adDBDate:
				case (int)AGPVars.DataTypeEnum.adDBTime:
				case (int)AGPVars.DataTypeEnum.adDBTimeStamp:
					this.FldSupport = true;
					this.FldQuoteS = "'";
					this.FldQuoteE = "'";
					// Only these four date and time types switch to "#" on Access.
					// adDBTimeStampOffset and adDBTime2 are not listed anywhere in this method, so
					// they reach the default branch and are marked unsupported.
					if ( (iFldType == (int)AGPVars.DataTypeEnum.adDate) ||
						 (iFldType == (int)AGPVars.DataTypeEnum.adDBDate) ||
						 (iFldType == (int)AGPVars.DataTypeEnum.adDBTime) ||
						 (iFldType == (int)AGPVars.DataTypeEnum.adDBTimeStamp) )
					{
						if (AGPVars.CurrentDBMSType == (int)AGPTables.DBMSTypeEnum.dbmsAccess)
						{
							this.FldQuoteS = "#";
							this.FldQuoteE = "#";
						}
					}
					break;
				// Binary types are supported and quoted like text.
				case (int)AGPVars.DataTypeEnum.adLongVarBinary:
					this.FldSupport = true;
					this.FldQuoteS = "'";
					this.FldQuoteE = "'";
					break;
				case (int)AGPVars.DataTypeEnum.adVarBinary:
					this.FldSupport = true;
					this.FldQuoteS = "'";
					this.FldQuoteE = "'";
					break;
				// Unlisted types turn FldSupport off. LoadFldDefault then uses that to switch off
				// generation, listing, viewing, adding and editing.
				default:
					this.FldSupport = false;
					break;
			}
		}

		// *** ] END: Copied from AGPTable.cs ***

	}
}
