/*
 * Holds the settings of one chart and the trendlines attached to it, plus a thin wrapper that
 * forwards chart operations to a named table in the current project. Most property setters on
 * AGPChart set the shared AGPVars.IsDirty flag and turn null into an empty string. Booleans and
 * numbers reach XML through string twin properties, while JSON uses the typed properties and skips
 * the twins. Trendlines live in a list with a "current" name and sequence that lookups, adds and
 * renames update. A new chart first loads per-user defaults from the registry, and AGPCharts
 * resolves its table through AGPVars.PROJ.DB on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace DORLERO
{
    /// <summary>
    /// Marked serializable so it can be persisted as part of a larger document; its persisted shape
    /// is set by the XML and JSON attributes on each member. Typed properties hidden from XML are
    /// paired with a *_Serialized string property that carries their value instead.
    /// </summary>
    [Serializable()]
    public class AGPChart 
    {
        /// <summary>
        /// Hidden from both serializers, so the value is never persisted and must be assigned again
        /// after loading; unlike most properties, setting it does not touch AGPVars.IsDirty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public int ChartSeq { get; set; }
       
        [System.Xml.Serialization.XmlAttribute("ChartName")]
        public String ChartName 
        {
            get 
            {
                return _ChartName;
            }
            set
            {
                // The flag is set even when the new value equals the old one, and also when the
                // XML serializer or LoadDefault assigns values, so loading a chart marks the
                // project dirty.
                AGPVars.IsDirty = true;
                // Both null and "" are stored as string.Empty, so the getter never returns null;
                // the other string properties follow the same rule.
                _ChartName = string.IsNullOrEmpty(value) ? string.Empty : value;
                // ChartVar is derived from the name on every assignment, so a value written
                // straight into ChartVar is overwritten the next time ChartName is set.
                this.ChartVar = AGPVars.strfieldName(_ChartName,"");
            }
        }
        
        private String _ChartName = String.Empty;
       
        /// <summary>
        /// Left out of XML but not JSON. After an XML load it is still filled in, because the
        /// deserializer sets ChartName and that setter recomputes it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]        
        public string ChartVar { get; set; }

        /// <summary>
        /// The bool itself is hidden from XML and written there through ShowChart_Serialized; JSON
        /// stores this typed property directly.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]        
        public bool ShowChart
        {
            get { return _ShowChart; }
            set
            {
                AGPVars.IsDirty = true;
                _ShowChart = value;
            }
        }

        private bool _ShowChart = true;

        /// <summary>
        /// XML twin of ShowChart. It carries JsonIgnore so the value is not written twice to JSON.
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ShowChart")]
        public string ShowChart_Serialized
        {
            // Written as "1" or "0" rather than "true"/"false".
            get { return ShowChart?"1":"0"; }
            // Only the exact string "1" means true; "0", "true", "", and a missing attribute
            // (null) all give false.
            set { ShowChart = value == "1"; }
        }
        
        [System.Xml.Serialization.XmlAttribute("ChartGenList")]
        public String ChartGenList
        {
            get
            {
                return _ChartGenList;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartGenList = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        [JsonIgnore]
        private String _ChartGenList = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartXFldName")]
        public String ChartXFldName 
        {
            get
            {
                return _ChartXFldName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartXFldName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartXFldName = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartYFldName")]
        public String ChartYFldName 
        {
            get
            {
                return _ChartYFldName;
            }
            set
            {
                AGPVars.IsDirty = true;
                // Multi-line input is flattened to a single line: "Sales\r\nCost" is stored as
                // "Sales|Cost". A lone "\n" is left as it is, and values read back are already in
                // the "|" form.
                _ChartYFldName = string.IsNullOrEmpty(value) ? string.Empty : value.Replace("\r\n", "|");
            }
        }

        private String _ChartYFldName = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartSeriesYAxis")]
        public String ChartSeriesYAxis
        {
            get
            {
                return _ChartSeriesYAxis;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartSeriesYAxis = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartSeriesYAxis = String.Empty;
        
        [System.Xml.Serialization.XmlAttribute("ChartSeriesRenderAs")]
        public String ChartSeriesRenderAs
        {
            get
            {
                return _ChartSeriesRenderAs;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartSeriesRenderAs = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartSeriesRenderAs = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartNameFldName")]
        public String ChartNameFldName 
        {
            get
            {
                return _ChartNameFldName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartNameFldName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartNameFldName = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartSeriesFldName")]
        public String ChartSeriesFldName 
        {
            get
            {
                return _ChartSeriesFldName;
            }
            set 
            {
                AGPVars.IsDirty = true;
                _ChartSeriesFldName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartSeriesFldName = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartSeriesFldOrder")]
        public String ChartSeriesFldOrder
        {
            get
            {
                return _ChartSeriesFldOrder;
            }
            set 
            {
                AGPVars.IsDirty = true;
                _ChartSeriesFldOrder = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartSeriesFldOrder = String.Empty;
        
        [System.Xml.Serialization.XmlAttribute("ChartSummaryType")]
        public String ChartSummaryType 
        {
            get
            {
                return _ChartSummaryType;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartSummaryType = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartSummaryType = String.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public int ChartType
        {
            get { return _ChartType; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartType = value;
            }
        }

        private int _ChartType = 0;

        /// <summary>
        /// XML twin of ChartType, written with int.ToString().
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartType")]
        public string ChartType_Serialized
        {
            get { return ChartType.ToString(); }
            // An empty or missing attribute becomes 0. Text that is not an integer, such as "2a",
            // makes Convert.ToInt32 throw a FormatException, and a value beyond the int range
            // throws an OverflowException; both escape to the deserializer.
            set { ChartType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int ChartSeriesType 
        {
            get
            { 
                return _ChartSeriesType;
            }
            set 
            {
                AGPVars.IsDirty = true;
                _ChartSeriesType = value;
            }
        }
        private int _ChartSeriesType = 0;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartSeriesType")]
        public string ChartSeriesType_Serialized
        {
            get { return ChartSeriesType.ToString(); }
            // Same conversion as the other integer twins: empty gives 0, and non-numeric text
            // throws.
            set { ChartSeriesType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ChartHtml5
        {
            get { return _ChartHtml5; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartHtml5 = value;
            }
        }

        /// <summary>
        /// Starts as true, so a chart built in code renders with this flag on unless a registry
        /// default or a loaded attribute turns it off.
        /// </summary>
        private bool _ChartHtml5 = true;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartHtml5")]
        public string ChartHtml5_Serialized
        {
            get { return ChartHtml5 ? "1" : "0"; }
            // As with the other flags, only "1" reads back as true.
            set { ChartHtml5 = value == "1"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int ChartWidth 
        {
            get
            { 
                return _ChartWidth;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartWidth = value;
            }
        }

        /// <summary>
        /// Width and height start at 0 unless LoadDefault finds a registry value.
        /// </summary>
        private int _ChartWidth = 0;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartWidth")]
        public string ChartWidth_Serialized
        {
            get { return ChartWidth.ToString(); }
            // Empty gives 0; any other text must parse as an int or the conversion throws.
            set { ChartWidth = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int ChartHeight 
        {
            get
            {
                return _ChartHeight;
            }
            set 
            {
                AGPVars.IsDirty = true;
                _ChartHeight = value;
            }
        }
        
        private int _ChartHeight = 0;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartHeight")]
        public string ChartHeight_Serialized
        {
            get { return ChartHeight.ToString(); }
            set { ChartHeight = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlAttribute("ChartBgColor")]
        public String ChartBgColor 
        {
            get
            {
                return _ChartBgColor;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartBgColor = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartBgColor = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartCaption")]
        public String ChartCaption
        {
            get
            {
                return _ChartCaption;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartCaption = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartCaption = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartChartBgColor")]
        public String ChartChartBgColor
        {
            get
            {
                return _ChartChartBgColor;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartChartBgColor = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartChartBgColor = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartChartBorderColor")]
        public String ChartChartBorderColor
        {
            get
            {
                return _ChartChartBorderColor;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartChartBorderColor = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartChartBorderColor = String.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public int ChartNumGridLines
        {
            get { return _ChartNumGridLines; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartNumGridLines = value;
            }
        }
        /// <summary>
        /// Default of 0 grid lines unless overridden by a registry default or a loaded attribute.
        /// </summary>
        private int _ChartNumGridLines = 0;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartNumGridLines")]
        public string ChartNumGridLines_Serialized
        {
            get { return ChartNumGridLines.ToString(); }
            // Same empty-to-0 rule as the other integer twins.
            set { ChartNumGridLines = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlAttribute("ChartGridColor")]
        public String ChartGridColor
        {
            get
            {
                return _ChartGridColor;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartGridColor = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartGridColor = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartXAxisName")]
        public String ChartXAxisName 
        {
            get
            {
                return _ChartXAxisName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartXAxisName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartXAxisName = String.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public bool ChartXAxisNameRotated
        {
            get { return _ChartXAxisNameRotated; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartXAxisNameRotated = value;
            }
        }
        private bool _ChartXAxisNameRotated = false;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartXAxisNameRotated")]
        public string ChartXAxisNameRotated_Serialized
        {
            get { return ChartXAxisNameRotated ? "1" : "0"; }
            // Only "1" sets the rotation; any other text clears it.
            set { ChartXAxisNameRotated = value == "1"; }
        }

        [System.Xml.Serialization.XmlAttribute("ChartYAxisName")]
        public String ChartYAxisName 
        {
            get
            {
                return _ChartYAxisName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartYAxisName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartYAxisName = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartPYAxisName")]
        public String ChartPYAxisName
        {
            get
            {
                return _ChartPYAxisName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartPYAxisName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartPYAxisName = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartSYAxisName")]
        public String ChartSYAxisName
        {
            get
            {
                return _ChartSYAxisName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartSYAxisName = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartSYAxisName = String.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public bool ChartYAxisNameRotated
        {
            get { return _ChartYAxisNameRotated; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartYAxisNameRotated = value;
            }
        }

        private bool _ChartYAxisNameRotated = false;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartYAxisNameRotated")]
        public string ChartYAxisNameRotated_Serialized
        {
            get { return ChartYAxisNameRotated ? "1" : "0"; }
            // Only "1" sets the rotation; any other text clears it.
            set { ChartYAxisNameRotated = value == "1"; }
        }

        /// <summary>
        /// Stored as a 64-bit long, so its XML twin parses with Convert.ToInt64 and accepts values
        /// beyond the int range.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]       
        public long ChartYAxisMinValue
        {
            get
            {
                return _ChartYAxisMinValue;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartYAxisMinValue = value;
            }
        }

        private long _ChartYAxisMinValue = 0L;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartYAxisMinValue")]
        public string ChartYAxisMinValue_Serialized
        {
            get { return ChartYAxisMinValue.ToString(); }
            // Empty gives 0L; text that is not a whole number, such as "1.5", throws a
            // FormatException.
            set { ChartYAxisMinValue = Convert.ToInt64(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public long ChartYAxisMaxValue
        {
            get
            {
                return _ChartYAxisMaxValue;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartYAxisMaxValue = value;
            }
        }

        private long _ChartYAxisMaxValue = 0L;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartYAxisMaxValue")]
        public string ChartYAxisMaxValue_Serialized
        {
            get { return ChartYAxisMaxValue.ToString(); }
            // Same long parsing as the minimum value: empty gives 0L and non-integer text throws.
            set { ChartYAxisMaxValue = Convert.ToInt64(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ChartShowNames
        {
            get { return _ChartShowNames; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartShowNames = value;
            }
        }
        /// <summary>
        /// Names, values and hover all start as true for a new chart.
        /// </summary>
        private bool _ChartShowNames = true;
        /// <summary>
        /// XML twin of ChartShowNames, using the "1"/"0" form.
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartShowNames")]
        public string ChartShowNames_Serialized
        {
            get { return ChartShowNames ? "1" : "0"; }
            set { ChartShowNames = value == "1"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ChartShowValues
        {
            get { return _ChartShowValues; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartShowValues = value;
            }
        }
        private bool _ChartShowValues = true;
        /// <summary>
        /// XML twin of ChartShowValues, using the "1"/"0" form.
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartShowValues")]
        public string ChartShowValues_Serialized
        {
            get { return ChartShowValues ? "1" : "0"; }
            set { ChartShowValues = value == "1"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ChartShowHover
        {
            get { return _ChartShowHover; }
            set
            {
                AGPVars.IsDirty = true;
                _ChartShowHover = value;
            }
        }
        private bool _ChartShowHover = true;
        /// <summary>
        /// XML twin of ChartShowHover, using the "1"/"0" form.
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartShowHover")]
        public string ChartShowHover_Serialized
        {
            get { return ChartShowHover ? "1" : "0"; }
            set { ChartShowHover = value == "1"; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int ChartAlpha 
        {
            get
            {
                return _ChartAlpha;
            }
            set 
            {
                AGPVars.IsDirty = true;
                _ChartAlpha = value;
            }
        }
        
        /// <summary>
        /// Starts at 0 unless a default or a loaded attribute supplies another value.
        /// </summary>
        private int _ChartAlpha = 0;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartAlpha")]
        public string ChartAlpha_Serialized
        {
            get { return ChartAlpha.ToString(); }
            // Empty gives 0; non-numeric text throws.
            set { ChartAlpha = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlAttribute("ChartColorPalette")]
        public String ChartColorPalette
        {
            get
            {
                return _ChartColorPalette;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartColorPalette = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartColorPalette = String.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public int ChartSortType
        {
            get
            {
                return _ChartSortType;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartSortType = value;
            }
        }
        
        private int _ChartSortType = 0;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartSortType")]
        public string ChartSortType_Serialized
        {
            get { return ChartSortType.ToString(); }
            // Empty gives 0; non-numeric text throws.
            set { ChartSortType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlAttribute("ChartSortSeq")]
        public String ChartSortSeq
        {
            get
            {
                return _ChartSortSeq;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartSortSeq = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
        
        private String _ChartSortSeq = String.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public int ChartPosition 
        {
            get
            {
                return _ChartPosition;
            }
            set 
            {
                AGPVars.IsDirty = true;
                _ChartPosition = value;
            }
        }

        /// <summary>
        /// A fresh chart starts at 4 here.
        /// </summary>
        private int _ChartPosition = 4;

        [JsonIgnore]
        [System.Xml.Serialization.XmlAttribute("ChartPosition")]
        public string ChartPosition_Serialized
        {
            get { return ChartPosition.ToString(); }
            // An empty or missing ChartPosition attribute sets 0, not the 4 a fresh chart gets
            // from its field initializer.
            set { ChartPosition = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
        }

        [System.Xml.Serialization.XmlAttribute("ChartDrillTable")]
        public String ChartDrillTable
        {
            get
            {
                return _ChartDrillTable;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartDrillTable = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartDrillTable = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartDrillSourceFields")]
        public String ChartDrillSourceFields
        {
            get
            {
                return _ChartDrillSourceFields;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartDrillSourceFields = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartDrillSourceFields = String.Empty;

        [System.Xml.Serialization.XmlAttribute("ChartDrillTargetFields")]
        public String ChartDrillTargetFields
        {
            get
            {
                return _ChartDrillTargetFields;
            }
            set
            {
                AGPVars.IsDirty = true;
                _ChartDrillTargetFields = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        private String _ChartDrillTargetFields = String.Empty;

        /// <summary>
        /// Get the value of a specified property that exists in this object.
        /// This may be used in a for loop to retrieve the values of all properties
        /// that have values.
        /// </summary>
        /// <param name="Name">The name of the property value to get.</param>
        /// <returns>The value of the property or an empty string when the property does not exist.</returns>
        public object GetV(string Name)
        {
            // The lookup is by exact, case-sensitive name among public instance properties only.
            // Fields such as ControlList or _Trendlines are not found, and an unknown name returns
            // "", which cannot be told apart from a string property holding "".
            PropertyInfo _pInfo = this.GetType().GetProperty(Name);
            if (_pInfo != null)
                return _pInfo.GetValue(this, null);
            else
                return String.Empty;
        }

        /// <summary>
        /// Set the value of a specified property to the specified value.
        /// This may be used in a for loop to set the values of properties.
        /// </summary>
        /// <param name="Name">The property name whose value is to be set.</param>
        /// <param name="Value">The value for the property.</param>
        /// <returns>True is returned if the value was set, false if setting the property failed.</returns>
        public bool SetV(string Name, object Value)
        {
            PropertyInfo _pInfo = this.GetType().GetProperty(Name);
            if (_pInfo != null)
            {
                try
                {
                    // Convert.ChangeType converts the value to the property's type first. For
                    // example, SetV("ChartWidth", "300") sets 300, while SetV("ShowChart", "1")
                    // fails because "1" does not parse as a bool (pass "1" to ShowChart_Serialized
                    // instead).
                    _pInfo.SetValue(this, Convert.ChangeType(Value, _pInfo.PropertyType), null);
                    return true;
                }
                catch (Exception)
                {
                    // Conversion failures, a null passed for a value-type property, writes to
                    // getter-only properties such as TrendlineCount, and exceptions from the
                    // setter all end up here as false.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Not serialized in either format, so it is rebuilt empty for every new chart.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public AGControlItems ControlList = new AGControlItems();

        /// <summary>
        /// This list is the real trendline storage that every trendline method below reads and
        /// changes. It is written as repeated "Trendline" XML elements and as a JSON array named
        /// "Trendlines".
        /// </summary>
        [JsonProperty(PropertyName = "Trendlines")]
        [System.Xml.Serialization.XmlElement("Trendline")]
        [ComVisible(false)]
        public List<AGPTrendline> _Trendlines = new List<AGPTrendline>();

        /// <summary>
        /// A separate object hidden from both serializers; the trendline methods in this class do
        /// not touch it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public AGPTrendlines Trendlines = new AGPTrendlines();

        /// <summary>
        /// Together with m_CurrentTrendlineSeq, this is a cursor that records the last trendline
        /// found, added or renamed; the read-only properties below expose it.
        /// </summary>
        private String m_CurrentTrendlineName = String.Empty;
        private int m_CurrentTrendlineSeq = 0;

        #region AGPTrendline Methods
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public string CurrentTrendlineName
        {
            get
            {
                return m_CurrentTrendlineName;
            }
        }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int CurrentTrendlineSequence
        {
            get
            {
                return m_CurrentTrendlineSeq;
            }
        }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int TrendlineCount
        {
            get
            {
                // Counts the entries in _Trendlines, the same list the 1-based position checks
                // measure against.
                return _Trendlines.Count;
            }
        }

        /// <summary>
        /// Takes either a name or a 1-based position, decided by the runtime type of Index.
        /// </summary>
        public bool TrendlineExist(Object Index)
        {
            if (Index is string)
            {
                // Name matching is exact and case-sensitive, so "Linear" does not match "linear".
                return (_Trendlines.Exists(t => t.TrendName == (string)Index));
            }
            else if (Index is Int16 || Index is Int32)
            {
                // Only Int16 and Int32 count as positions; a long or byte falls through to false.
                // For example, with 3 trendlines, 1 to 3 give true while 0 and 4 give false.
                int i = Convert.ToInt32(Index);
                return !(((i < 1) || (i > TrendlineCount)));
            }
            else
                return false;
        }

        /// <summary>
        /// The cast in each branch makes the call bind to the private string or int overload
        /// instead of calling this object overload again. Unsupported index types return null.
        /// </summary>
        public AGPTrendline TrendlineItem(Object Index)
        {
            if (Index is string)
                return TrendlineItem((string)Index);
            else if (Index is Int16 || Index is Int32)
                return TrendlineItem(Convert.ToInt32(Index));
            else
                return null;
        }

        private AGPTrendline TrendlineItem(string Index)
        {
            // An exact, case-sensitive match, returning the first match. A hit moves the
            // current-trendline cursor to it; a miss leaves the cursor unchanged.
            AGPTrendline _t = _Trendlines.Find(t => t.TrendName == Index);
            if (_t != null)
            {
                m_CurrentTrendlineName = _t.TrendName;
                m_CurrentTrendlineSeq = _t.TrendSeq;
                return _t;
            }
            else
            {
                return null;
            }
        }

        private AGPTrendline TrendlineItem(int Index)
        {
            // The index is a 1-based list position, not a TrendSeq value. The two agree while the
            // sequences run 1..n in list order, which AddTrendline and DeleteTrendline keep as
            // long as the list starts that way.
            if ((Index < 1) || (Index > _Trendlines.Count))
            {
                return null;
            }
            else
            {
                AGPTrendline t = _Trendlines.ElementAt(Index - 1);
                m_CurrentTrendlineName = t.TrendName;
                m_CurrentTrendlineSeq = t.TrendSeq;
                return t;
            }
        }
        /// <summary>
        /// Same as Item property, but triggers the current indices to be recalculated.
        /// </summary>
        /// <param name="Index">The index of the item to return. Ordinal sequence.</param>
        /// <returns>The trendline at the index or null if it does not exist.</returns>
        public AGPTrendline TrendlineSeq(int Index)
        {
            // Matches the stored TrendSeq value rather than the list position, and moves the
            // cursor on a hit.
            AGPTrendline _t = _Trendlines.Find(t => t.TrendSeq == Index);
            if (_t != null)
            {
                m_CurrentTrendlineName = _t.TrendName;
                m_CurrentTrendlineSeq = _t.TrendSeq;
                return _t;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a trendline by name and makes it current. If the name matches an existing one
        /// except for case, the existing trendline is renamed instead and no new item is added.
        /// </summary>
        public bool AddTrendline(String Name)
        {
            if (String.IsNullOrEmpty(Name))
            {
                // name cannot be empty.
                return false;
            }
            else if (TrendlineExist(Name))
            {
                // name must be unique in the collection.
                return false;
            }
            else
            {
                // For example, with "Linear" present, AddTrendline("linear") renames it to
                // "linear" and returns the result of ChangeTrendline, so TrendlineCount stays the
                // same.
                string _t = TrendlineExistWithDifferentCase(Name);
                if (!String.IsNullOrEmpty(_t))
                {
                    // rename existing trendline to name specified
                    return ChangeTrendline(_t, Name);
                }
                else
                {
                    AGPTrendline t = new AGPTrendline();
                    t.TrendName = Name;
                    // The new sequence is one past the current count: with 2 trendlines the new
                    // one gets TrendSeq 3, which matches its 1-based position at the end of the
                    // list.
                    t.TrendSeq = _Trendlines.Count + 1;
                    _Trendlines.Add(t);
                    m_CurrentTrendlineName = t.TrendName;
                    m_CurrentTrendlineSeq = t.TrendSeq;
                    return true;
                }
            }
        }

        private String TrendlineExistWithDifferentCase(String Index)
        {
            // Compares both names lowercased with invariant culture and returns the stored
            // spelling of the first match, or "" when none match.
            AGPTrendline _t = _Trendlines.Find(t => t.TrendName.ToLowerInvariant() == Index.ToLowerInvariant());
            if (_t != null)
            {
                return _t.TrendName;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Renames a trendline, checking its inputs in order: empty names fail, an identical name
        /// succeeds without changes, a missing old name fails, and a new name already in use fails.
        /// </summary>
        public bool ChangeTrendline(String OldName, String NewName)
        {
            if (String.IsNullOrEmpty(OldName) || String.IsNullOrEmpty(NewName))
            {
                return false;
            }
            else if (OldName == NewName)
            {
                // Returns true without moving the cursor, because nothing changes.
                return true;
            }
            else if (!TrendlineExist(OldName))
            {
                return false;
            }
            else if (OldName.ToLowerInvariant() != NewName.ToLowerInvariant() && TrendlineExist(NewName))
            {
                return false;
            }
            else
            {
                // The existence check above means this lookup cannot return null. The lookup also
                // moves the cursor to the trendline before it is renamed.
                AGPTrendline _t = TrendlineItem(OldName);
                _t.TrendName = NewName;
                m_CurrentTrendlineName = NewName;
                m_CurrentTrendlineSeq = _t.TrendSeq;
            }
            return true;
        }

        /// <summary>
        /// Accepts a name or a 1-based position, like TrendlineExist. Any other index type leaves
        /// _t null and the call returns false.
        /// </summary>
        public bool DeleteTrendline(object Index)
        {
            AGPTrendline _t = null;
            if (Index is string)
                _t = TrendlineItem((string)Index);
            else if (Index is Int16 || Index is Int32)
                _t = TrendlineItem(Convert.ToInt32(Index));

            if (_t == null)
            {
                return false;
            }
            else
            {
                int _i = _t.TrendSeq;

                // Closes the gap in the sequence numbers. With TrendSeq 1, 2, 3 and the item at 2
                // deleted, that item drops to 1 and the third drops to 2; the deleted item is then
                // removed, leaving 1, 2.
                foreach (AGPTrendline trend in _Trendlines)
                {
                    if (trend.TrendSeq >= _i)
                        trend.TrendSeq--;
                }
                // Removes the exact object found above, by reference, and returns true when it was
                // in the list.
                return _Trendlines.Remove(_t);
            }
        }

        #endregion
       
        /// <summary>
        /// Internal, so charts are created only from code in this assembly; the registry defaults
        /// are applied before any caller or deserializer sets values.
        /// </summary>
        internal AGPChart() 
        {
            LoadDefault();
        }

        private void LoadDefault()
        {

            // Defaults come from HKEY_CURRENT_USER under the settings path in
            // common.reg_Section_Settings plus "\Chart". When that key does not exist, the field
            // initializers stand.
            RegistryKey rk = Registry.CurrentUser;
            string subKeyselect = common.reg_Section_Settings + @"\" + "Chart";
            RegistryKey rkChart = rk.OpenSubKey(subKeyselect);
            if (rkChart != null)
            {
                // Each registry value name must match a public property name exactly, including
                // case; names that match no property are skipped.
                foreach (string k in rkChart.GetValueNames())
                {
                    Object o = rkChart.GetValue(k);
                    RegistryValueKind kind = rkChart.GetValueKind(k);
                    PropertyInfo _pInfo = this.GetType().GetProperty(k);
                    if (_pInfo != null)
                    {
                        try
                        {
                            // Registry data is converted by the target property's type. A DWORD 0
                            // or 1 becomes false or true for a bool, while a string "1" fails to
                            // convert to bool. Ints and longs go through Convert, and anything
                            // else, such as string data for a string property, is assigned as
                            // read.
                            if (_pInfo.PropertyType == typeof(bool))
                                _pInfo.SetValue(this, Convert.ToBoolean(o), null);
                            else if (_pInfo.PropertyType == typeof(Int32))
                                _pInfo.SetValue(this, Convert.ToInt32(o), null);
                            else if (_pInfo.PropertyType == typeof(Int64))
                                _pInfo.SetValue(this, Convert.ToInt64(o), null);
                            else
                                _pInfo.SetValue(this, o, null);
                        }
                        catch (Exception ex)
                        {
                            // Any conversion or assignment failure, including a value named after
                            // a getter-only property, is thrown again, so the constructor fails
                            // rather than skipping that value.
                            throw ex;
                        }
                    }
                }
                // The key is closed only after every value has been applied; an exception thrown
                // above leaves this line unreached.
                rkChart.Close();
            }
        }
    }

    //***********************************************************************************
    // Reflection Class for CHARTs 
    //***********************************************************************************
    [DefaultMember("Item")]
    public class AGPCharts
    {
        /// <summary>
        /// Names the table that curName, curSeq, Count, ChartExist, Item, Seq, SetItem and SetSeq
        /// act on. Add, Change and Delete take their own TblName parameter, which hides this field,
        /// so they act on whichever table is passed in.
        /// </summary>
        internal String TblName = String.Empty;
        /// <summary>
        /// Internal, so only this assembly creates the wrapper and sets TblName; the wrapper holds
        /// no other state.
        /// </summary>
        internal AGPCharts() { }

        public String curName
        {
            get 
            {
                // The table is looked up again on every access, so the result reflects that
                // table's current chart at the moment of the call.
                return AGPVars.PROJ.DB.TableItem(TblName).CurrentChartName;
            }
        }

        public int curSeq
        {
            get
            {
                return AGPVars.PROJ.DB.TableItem(TblName).CurrentChartSequence;
            }
        }

        public bool Add(string TblName, string Name)
        {
            // Uses the TblName argument, not the field, to choose the table.
            return AGPVars.PROJ.DB.TableItem(TblName).AddChart(Name);
        }

        public bool Change(string TblName, string OldName, string NewName)
        {
            // Uses the TblName argument, not the field, to choose the table.
            return AGPVars.PROJ.DB.TableItem(TblName).ChangeChart(OldName, NewName);
        }        

        public int Count()
        {
            return AGPVars.PROJ.DB.TableItem(TblName).ChartCount;
        }

        public bool Delete(string TblName, string Index)
        {
            // Uses the TblName argument, not the field; the index is always passed as a string
            // here.
            return AGPVars.PROJ.DB.TableItem(TblName).DeleteChart(Index);
        }
        
        public bool ChartExist(Object Index)
        {
            return AGPVars.PROJ.DB.TableItem(TblName).ChartExist(Index);
        }

        /// <summary>
        /// Marked as the default member by the DefaultMember attribute on the class, so late-bound
        /// callers that use the default member reach this method. The index is passed to the table
        /// unchanged.
        /// </summary>
        public AGPChart Item( Object Index) 
        {
            return AGPVars.PROJ.DB.TableItem(TblName).ChartItem(Index);
        }

        public AGPChart Seq(int Index) 
        {
            // Looks up by sequence value, as opposed to Item's object index.
            return AGPVars.PROJ.DB.TableItem(TblName).ChartSeq(Index);
        }

        public void SetItem(Object Index) 
        {
            // Returns nothing. Its work is done by the table's SetChartItem, which this wrapper
            // calls with the index unchanged.
            AGPVars.PROJ.DB.TableItem(TblName).SetChartItem(Index);
        }
        
        public void SetSeq(int Index)
        {
            // Like SetItem, but passes a sequence number to the table's SetChartSeq.
            AGPVars.PROJ.DB.TableItem(TblName).SetChartSeq(Index);
        }
    }
}
