using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace DORLERO
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class AGP
    {
        public AGPProject Project
        {
            get { return AGPVars.PROJ; }
            set { AGPVars.PROJ = value; }
        }

        public int DBCnt
        {
            get
            {
                if (Project == null || string.IsNullOrEmpty(Project.DB.DBName) || string.IsNullOrEmpty(Project.DB.DBType))
                    return 0;
                return 1;
            }
        }

        public bool ProjInit
        {
            get { return Project != null && Project.DB.TableCount > 0; }
        }

        public AGPMenus MenuList
        {
            get { return Project?.Menus; }
        }

        public AGPExtensions Extensions
        {
            get { return Project?.Extensions; }
        }

        public int hwnd
        {
            get { return lhWnd; }
            set { lhWnd = value; }
        }

        public string ProjErr
        {
            get { return Project.ProjErr; }
            set { Project.ProjErr = value; }
        }

        public bool Cancelled
        {
            get { return Project.Cancelled; }
            set { Project.Cancelled = value; }
        }

        public string ProjErrDb
        {
            get { return Project.ProjErrDb; }
            set { Project.ProjErrDb = value; }
        }

        internal bool GetVBoolean(string Name)
        {
            object value = GetV(Name);
            bool parsed;
            return ((!(value is bool))
                ? ((!(value is string)) ? (bool.TryParse(Convert.ToString(value), out parsed) && parsed) : (Convert.ToString(value) == "1"))
                : ((bool)value));
        }

        public object GetV(string Name)
        {
            PropertyInfo property = Project.GetType().GetProperty(Name);
            if (property != null)
            {
                return property.GetValue(Project, null);
            }
            AGPProject.AGProperty prop = Project.Properties.Find((AGPProject.AGProperty p) => p.Id == Name);
            if (prop != null)
            {
                return prop.Value;
            }
            string type = Project.Settings.LoadSettingType("Project", Name);
            if (string.IsNullOrEmpty(type))
            {
                type = "String";
            }
            string value = Project.Settings.LoadSettingValue("Project", Name);
            if (!string.IsNullOrEmpty(value))
            {
                prop = new AGPProject.AGProperty
                {
                    Id = Name,
                    Type = type,
                    Value = value
                };
                Project.Properties.Add(prop);
                return value;
            }
            return string.Empty;
        }

        public bool SetV(string Name, object Value)
        {
            PropertyInfo property = Project.GetType().GetProperty(Name);
            if (property != null)
            {
                try
                {
                    property.SetValue(Project, Convert.ChangeType(Value, property.PropertyType), null);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                SetProperty(Name, Value);
            }
            return true;
        }

        private bool PropertyExists(string Name)
        {
            PropertyInfo property = Project.GetType().GetProperty(Name);
            if (property != null)
            {
                return true;
            }
            return Project.Properties.Find((AGPProject.AGProperty p) => p.Id == Name) != null;
        }

        private string GetValueType(object Value)
        {
            if (Value is bool)
            {
                return "Boolean";
            }
            if (Value is int)
            {
                return "Integer";
            }
            if (Value is long)
            {
                return "Long";
            }
            if (Value is float)
            {
                return "Single";
            }
            if (Value is double)
            {
                return "Double";
            }
            return "String";
        }

        private void SetProperty(string Name, object Value)
        {
            AGPProject.AGProperty prop = Project.Properties.Find((AGPProject.AGProperty p) => p.Id == Name);
            string type = Project.Settings.LoadSettingType("Project", Name);
            if (string.IsNullOrEmpty(type))
            {
                type = GetValueType(Value);
            }
            if (prop == null)
            {
                prop = new AGPProject.AGProperty
                {
                    Id = Name,
                    Type = type
                };
                Project.Properties.Add(prop);
            }
            prop.Value = common.cData2(Value, type);
        }

        private void SetProperty_Loaded(string Name, object Value)
        {
            AGPProject.AGProperty prop = AGPVars.Properties_Loaded.Find((AGPProject.AGProperty p) => p.Id == Name);
            string type = Project.Settings.LoadSettingType("Project", Name);
            if (string.IsNullOrEmpty(type))
            {
                type = GetValueType(Value);
            }
            if (prop == null)
            {
                prop = new AGPProject.AGProperty
                {
                    Id = Name,
                    Type = type
                };
                AGPVars.Properties_Loaded.Add(prop);
            }
            prop.Value = common.cData2(Value, type);
        }

        public string ReadRegValue(string sClass, string sSection, string sKey)
        {
            return common.LoadRegValue(sClass, sSection, sKey);
        }

        public void AddTrace(string str)
        {
            if (AGPVars.p_projtrace != "")
            {
                AGPVars.p_projtrace += Environment.NewLine;
            }
            AGPVars.p_projtrace += str;
        }

        public void AddProj(string strProjName)
        {
            AGPVars.PROJ = new AGPProject();
            if (!string.IsNullOrEmpty(strProjName))
                AGPVars.PROJ.ProjName = strProjName;
            LoadDefault();
        }

        public void DeleteProj()
        {
            AGPVars.PROJ = null;
            AGPVars.PROJ = new AGPProject();
        }

        private string LoadExt(string Ext)
        {
            string result = "";
            if (Ext == "*")
            {
                if (Project.ProgramLanguage == "C#")
                    result = "cs";
                else
                    result = "vb";
            }
            else
            {
                result = Ext;
            }
            return result;
        }

        public bool AddViewTemplateExtension(string sName, string sXmlFile)
        {
            string viewTemplateExtensionFolder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, sXmlFile);
            if (string.IsNullOrEmpty(viewTemplateExtensionFolder))
                return false;
            if (Extensions.Add(sName))
            {
                AGPExtension aGPExtension = Extensions.Item(sName);
                aGPExtension.XmlFile = sXmlFile;
                aGPExtension.Template = ExtensionTemplateFile(viewTemplateExtensionFolder, sXmlFile);
                aGPExtension.Enabled = true;
                aGPExtension.IsViewTemplate = true;
                aGPExtension.Folder = viewTemplateExtensionFolder;
                return true;
            }
            return false;
        }

        private string ExtensionTemplateFile(string ExtFolder, string XmlFile)
        {
            if (!string.IsNullOrEmpty(ExtFolder) && !string.IsNullOrEmpty(XmlFile))
            {
                string path = common.ProperFolderName(ExtFolder) + XmlFile;
                if (File.Exists(path))
                {
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(path);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        XmlNode xmlNode = documentElement.SelectSingleNode("//file");
                        if (!string.IsNullOrEmpty(xmlNode.InnerText))
                        {
                            return xmlNode.InnerText;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return string.Empty;
        }

        public bool AddEditTemplateExtension(string sName, string sXmlFile)
        {
            string editTemplateExtensionFolder = GetEditTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, sXmlFile);
            if (string.IsNullOrEmpty(editTemplateExtensionFolder))
                return false;
            if (Extensions.Add(sName))
            {
                AGPExtension aGPExtension = Extensions.Item(sName);
                aGPExtension.XmlFile = sXmlFile;
                aGPExtension.Template = ExtensionTemplateFile(editTemplateExtensionFolder, sXmlFile);
                aGPExtension.Enabled = true;
                aGPExtension.IsEditTemplate = true;
                aGPExtension.Folder = editTemplateExtensionFolder;
                return true;
            }
            return false;
        }

        public bool AddExtension(string sName, string sTemplate, string sXmlFile)
        {
            string extensionFolder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, sXmlFile);
            if (string.IsNullOrEmpty(extensionFolder))
            {
                if (Project.AddExtension(sName))
                {
                    AGPExtension aGPExtension = Project.ExtensionItem(sName);
                    aGPExtension.Template = sTemplate;
                    aGPExtension.XmlFile = sXmlFile;
                    aGPExtension.Enabled = true;
                }
                return false;
            }
            if (Project.AddExtension(sName))
            {
                AGPExtension aGPExtension2 = Project.ExtensionItem(sName);
                aGPExtension2.Template = sTemplate;
                aGPExtension2.Folder = extensionFolder;
                aGPExtension2.XmlFile = sXmlFile;
                aGPExtension2.Enabled = true;
                if (!string.IsNullOrEmpty(sXmlFile))
                {
                    string path = common.ProperFolderName(aGPExtension2.Folder) + sXmlFile;
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(path);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        XmlNode xmlNode = documentElement.SelectSingleNode("//file");
                        if (!string.IsNullOrEmpty(xmlNode.InnerText))
                            aGPExtension2.Template = xmlNode.InnerText;
                        AGPExtProj pROJ = aGPExtension2.PROJ;
                        xmlNode = documentElement.SelectSingleNode("//Project");
                        string b2 = common.LoadNodeCondition(xmlNode);
                        if (CheckCond(b2, null))
                        {
                            pROJ.ExtProperties.Load(documentElement, "//Project/Attribute", ref pROJ.Properties, true);
                        }
                        if (DBCnt != 0)
                        {
                            AGPExtDb dB = pROJ.DB;
                            xmlNode = documentElement.SelectSingleNode("//Project/Database");
                            b2 = common.LoadNodeCondition(xmlNode);
                            if (CheckCond(b2, null))
                            {
                                dB.ExtProperties.Load(documentElement, "//Project/Database/Attribute", ref dB.Properties, true);
                            }
                            xmlNode = documentElement.SelectSingleNode("//Project/Database/Table");
                            if (xmlNode != null)
                            {
                                foreach (AGPTable item in Project.DB._Tables)
                                {
                                    if (!item.TblLoaded)
                                        continue;
                                    XmlNodeList xmlNodeList = documentElement.SelectNodes("//Project/Database/Table/Attribute");
                                    if (xmlNodeList.Count > 0)
                                    {
                                        if (!AddExtendedTable(sName, item.TblName, documentElement))
                                        {
                                            continue;
                                        }
                                        AGPExtTable aGPExtTable = dB.TableItem(item.TblName);
                                    }
                                    xmlNode = documentElement.SelectSingleNode("//Project/Database/Table/Chart");
                                    if (xmlNode != null)
                                    {
                                        foreach (AGPChart _Chart in item._Charts)
                                        {
                                            AddExtendedChart(sName, item.TblName, _Chart.ChartName, documentElement);
                                        }
                                    }
                                    xmlNode = documentElement.SelectSingleNode("//Project/Database/Table/Field");
                                    if (xmlNode != null)
                                    {
                                        foreach (AGPField _Field in item._Fields)
                                        {
                                            AddExtendedField(sName, item.TblName, _Field.FldName, documentElement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                return true;
            }
            return false;
        }

        private string GetExtensionFolder(string sProductName, string sProductVer, string sXmlFile, bool bAlwaysLoadFromRegistry = false)
        {
            string text = bAlwaysLoadFromRegistry ? string.Empty : common.LoadRegDefault("ExtensionFolder");
            string sClass = "Software\\" + sProductName + "\\" + sProductVer + "\\Extensions";
            if (string.IsNullOrEmpty(text))
            {
                common.reg_ValueKey = "SourceFolder";
                text = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (!string.IsNullOrEmpty(text) && File.Exists(common.ProperFolderName(text) + sXmlFile))
                return text;
            text = bAlwaysLoadFromRegistry ? string.Empty : common.LoadRegDefault("ExtensionFolder2");
            if (string.IsNullOrEmpty(text))
            {
                common.reg_ValueKey = "SourceFolder2";
                text = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (!string.IsNullOrEmpty(text) && File.Exists(common.ProperFolderName(text) + sXmlFile))
                return text;
            return string.Empty;
        }

        private string GetViewTemplateExtensionFolder(string sProductName, string sProductVer, string sXmlFile)
        {
            string text = common.LoadRegDefault("CustomViewTagsFolder");
            if (string.IsNullOrEmpty(text))
            {
                string sClass = "Software\\" + sProductName + "\\" + sProductVer + "\\Extensions";
                common.reg_ValueKey = "CustomViewTagsFolder";
                text = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (File.Exists(common.ProperFolderName(text) + sXmlFile))
                return text;
            return string.Empty;
        }

        private string GetEditTemplateExtensionFolder(string sProductName, string sProductVer, string sXmlFile)
        {
            string text = common.LoadRegDefault("CustomEditTagsFolder");
            if (string.IsNullOrEmpty(text))
            {
                string sClass = "Software\\" + sProductName + "\\" + sProductVer + "\\Extensions";
                common.reg_ValueKey = "CustomEditTagsFolder";
                text = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (File.Exists(common.ProperFolderName(text) + sXmlFile))
                return text;
            return string.Empty;
        }

        public object GetExtDefault(string sExtName, string sNodeType, string sAttName)
        {
            string xpath = string.Empty;
            switch (sNodeType.ToLowerInvariant())
            {
                case "project":
                    xpath = "//Project/Attribute";
                    break;
                case "database":
                    xpath = "//Project/Database/Attribute";
                    break;
                case "table":
                    xpath = "//Project/Database/Table/Attribute";
                    break;
                case "chart":
                    xpath = "//Project/Database/Table/Chart/Attribute";
                    break;
                case "field":
                    xpath = "//Project/Database/Table/Field/Attribute";
                    break;
                default:
                    xpath = "//Project/Attribute";
                    break;
            }
            string text = string.Empty;
            string text2 = string.Empty;
            string value = string.Empty;
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null)
            {
                string path = common.ProperFolderName(aGPExtension.Folder) + aGPExtension.XmlFile;
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(path);
                    XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes(xpath);
                    foreach (XmlNode item in xmlNodeList)
                    {
                        text = common.GetNodeAtt(item, "name");
                        if (text == sAttName)
                        {
                            text2 = common.GetNodeAtt(item, "type");
                            if (string.IsNullOrEmpty(text2))
                                text2 = "String";
                            value = common.GetNodeAtt(item, "default");
                            break;
                        }
                    }
                    return common.cData(value, text2);
                }
                catch
                {
                }
            }
            return null;
        }

        public bool SetExtProjAtt(string sExtName, string sAttName, object val)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ != null && aGPExtension.PROJ.ExtProperties != null)
            {
                aGPExtension.PROJ.ExtProperties.SetProperty(ref aGPExtension.PROJ.Properties, sAttName, val);
                return true;
            }
            return false;
        }

        public object GetExtProjAtt(string sExtName, string sAttName)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ.ExtProperties.PropertyExists(aGPExtension.PROJ.Properties, sAttName))
            {
                return aGPExtension.PROJ.ExtProperties.GetProperty(aGPExtension.PROJ.Properties, sAttName);
            }
            return null;
        }

        public bool SetExtDbAtt(string sExtName, string sAttName, string val)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ != null && aGPExtension.PROJ.DB != null && aGPExtension.PROJ.DB.ExtProperties != null)
            {
                aGPExtension.PROJ.DB.ExtProperties.SetProperty(ref aGPExtension.PROJ.DB.Properties, sAttName, val);
                return true;
            }
            return false;
        }

        public object GetExtDbAtt(string sExtName, string sAttName)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ.DB.ExtProperties.PropertyExists(aGPExtension.PROJ.DB.Properties, sAttName))
            {
                return aGPExtension.PROJ.DB.ExtProperties.GetProperty(aGPExtension.PROJ.DB.Properties, sAttName);
            }
            return null;
        }

        public bool SetExtTblAtt(string sExtName, string sTblName, string sAttName, object val)
        {
            if (Project.DB.TableItem(sTblName) == null)
                return false;
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null)
            {
                AGPExtDb dB = aGPExtension.PROJ.DB;
                if (!dB.TableExist(sTblName))
                {
                    string path = common.ProperFolderName(aGPExtension.Folder) + aGPExtension.XmlFile;
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(path);
                        XmlNode documentElement = xmlDocument.DocumentElement;
                        AddExtendedTable(sExtName, sTblName, documentElement);
                    }
                    catch
                    {
                    }
                }
                AGPExtTable aGPExtTable = dB.TableItem(sTblName);
                if (aGPExtTable != null)
                {
                    aGPExtTable.ExtProperties.SetProperty(ref aGPExtTable.Properties, sAttName, val);
                    return true;
                }
            }
            return false;
        }

        public object GetExtTblAtt(string sExtName, string sTblName, string sAttName)
        {
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return null;
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ.DB.TableExist(sTblName))
            {
                return aGPExtension.PROJ.DB.TableItem(sTblName).ExtProperties.GetProperty(aGPExtension.PROJ.DB.TableItem(sTblName).Properties, sAttName);
            }
            return null;
        }

        public bool SetExtChartAtt(string sExtName, string sTblName, string sChartName, string sAttName, object val)
        {
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return false;
            AGPChart aGPChart = aGPTable.ChartItem(sChartName);
            if (aGPChart == null)
            {
                return false;
            }
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null)
            {
                AGPExtDb dB = aGPExtension.PROJ.DB;
                if (!dB.TableExist(sTblName))
                {
                    string path = common.ProperFolderName(aGPExtension.Folder) + aGPExtension.XmlFile;
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(path);
                        XmlNode documentElement = xmlDocument.DocumentElement;
                        AddExtendedTable(sExtName, sTblName, documentElement);
                    }
                    catch
                    {
                    }
                }
                AGPExtTable aGPExtTable = dB.TableItem(sTblName);
                if (aGPExtTable != null)
                {
                    if (!aGPExtTable.ChartExist(sChartName))
                    {
                        string path2 = common.ProperFolderName(aGPExtension.Folder) + aGPExtension.XmlFile;
                        try
                        {
                            XmlDocument xmlDocument2 = new XmlDocument();
                            xmlDocument2.XmlResolver = null;
                            xmlDocument2.Load(path2);
                            XmlNode documentElement2 = xmlDocument2.DocumentElement;
                            AddExtendedChart(sExtName, sTblName, sChartName, documentElement2);
                        }
                        catch
                        {
                        }
                    }
                    AGPExtChart aGPExtChart = aGPExtTable.ChartItem(sChartName);
                    if (aGPExtChart != null)
                    {
                        aGPExtChart.ExtProperties.SetProperty(ref aGPExtChart.Properties, sAttName, val);
                        return true;
                    }
                }
            }
            return false;
        }

        public object GetExtChartAtt(string sExtName, string sTblName, string sChartName, string sAttName)
        {
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return null;
            AGPChart aGPChart = aGPTable.ChartItem(sChartName);
            if (aGPChart == null)
                return null;
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ.DB.TableExist(sTblName) && aGPExtension.PROJ.DB.TableItem(sTblName).ChartExist(sChartName))
            {
                AGPExtChart aGPExtChart = aGPExtension.PROJ.DB.TableItem(sTblName).ChartItem(sChartName);
                return aGPExtChart.ExtProperties.GetProperty(aGPExtChart.Properties, sAttName);
            }
            return null;
        }

        public bool SetExtFldAtt(string sExtName, string sTblName, string sFldName, string sAttName, object val)
        {
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return false;
            AGPField aGPField = aGPTable.FieldItem(sFldName);
            if (aGPField == null)
            {
                return false;
            }
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null)
            {
                AGPExtDb dB = aGPExtension.PROJ.DB;
                if (!dB.TableExist(sTblName))
                {
                    string path = common.ProperFolderName(aGPExtension.Folder) + aGPExtension.XmlFile;
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(path);
                        XmlNode documentElement = xmlDocument.DocumentElement;
                        AddExtendedTable(sExtName, sTblName, documentElement);
                    }
                    catch
                    {
                    }
                }
                AGPExtTable aGPExtTable = dB.TableItem(sTblName);
                if (aGPExtTable != null)
                {
                    if (!aGPExtTable.FieldExist(sFldName))
                    {
                        string path2 = common.ProperFolderName(aGPExtension.Folder) + aGPExtension.XmlFile;
                        try
                        {
                            XmlDocument xmlDocument2 = new XmlDocument();
                            xmlDocument2.XmlResolver = null;
                            xmlDocument2.Load(path2);
                            XmlNode documentElement2 = xmlDocument2.DocumentElement;
                            AddExtendedField(sExtName, sTblName, sFldName, documentElement2);
                        }
                        catch
                        {
                        }
                    }
                    AGPExtField aGPExtField = aGPExtTable.FieldItem(sFldName);
                    if (aGPExtField != null)
                    {
                        aGPExtField.ExtProperties.SetProperty(ref aGPExtField.Properties, sAttName, val);
                        return true;
                    }
                }
            }
            return false;
        }

        public object GetExtFldAtt(string sExtName, string sTblName, string sFldName, string sAttName)
        {
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return null;
            AGPField aGPField = aGPTable.FieldItem(sFldName);
            if (aGPField == null)
                return null;
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension != null && aGPExtension.PROJ.DB.TableExist(sTblName) && aGPExtension.PROJ.DB.TableItem(sTblName).FieldExist(sFldName))
            {
                return aGPExtension.PROJ.DB.TableItem(sTblName).FieldItem(sFldName).ExtProperties.GetProperty(aGPExtension.PROJ.DB.TableItem(sTblName).FieldItem(sFldName).Properties, sAttName);
            }
            return null;
        }

        private bool AddExtendedTable(string sExtName, string sTblName, XmlNode root)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension == null)
                return false;
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return false;
            XmlNode xmlNode = root.SelectSingleNode("//Project/Database/Table");
            string b = common.LoadNodeCondition(xmlNode);
            Project.DB.SetTableItem(aGPTable.TblName);
            if (!CheckCond(b, null))
                return false;
            if (!aGPExtension.PROJ.DB.AddTable(sTblName))
                return false;
            AGPExtTable aGPExtTable = aGPExtension.PROJ.DB.TableItem(aGPTable.TblName);
            aGPExtTable.ExtProperties.Load(root, "//Project/Database/Table/Attribute", ref aGPExtTable.Properties, true);
            return true;
        }

        private bool AddExtendedChart(string sExtName, string sTblName, string sChartName, XmlNode root)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension == null)
                return false;
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return false;
            AGPChart aGPChart = aGPTable.ChartItem(sChartName);
            if (aGPChart == null)
                return false;
            XmlNode xmlNode = root.SelectSingleNode("//Project/Database/Table/Chart");
            string b = common.LoadNodeCondition(xmlNode);
            Project.DB.SetTableItem(aGPTable.TblName);
            aGPTable.SetChartItem(aGPChart.ChartName);
            if (!CheckCond(b, null))
                return false;
            if (!aGPExtension.PROJ.DB.AddTable(sTblName))
                return false;
            AGPExtTable aGPExtTable = aGPExtension.PROJ.DB.TableItem(sTblName);
            if (!aGPExtTable.AddChart(sChartName))
                return false;
            AGPExtChart aGPExtChart = aGPExtTable.ChartItem(sChartName);
            aGPExtChart.ExtProperties.Load(root, "//Project/Database/Table/Chart/Attribute", ref aGPExtChart.Properties, true);
            return true;

        }

        private bool AddExtendedField(string sExtName, string sTblName, string sFldName, XmlNode root)
        {
            AGPExtension aGPExtension = Project.ExtensionItem(sExtName);
            if (aGPExtension == null)
                return false;
            AGPTable aGPTable = Project.DB.TableItem(sTblName);
            if (aGPTable == null)
                return false;
            AGPField aGPField = aGPTable.FieldItem(sFldName);
            if (aGPField == null)
                return false;
            XmlNode xmlNode = root.SelectSingleNode("//Project/Database/Table/Field");
            string b = common.LoadNodeCondition(xmlNode);
            Project.DB.SetTableItem(aGPTable.TblName);
            aGPTable.SetFieldItem(aGPField.FldName);
            if (!CheckCond(b, null))
                return false;
            if (!aGPExtension.PROJ.DB.AddTable(sTblName))
                return false;
            AGPExtTable aGPExtTable = aGPExtension.PROJ.DB.TableItem(sTblName);
            if (!aGPExtTable.AddField(sFldName))
                return false;
            AGPExtField aGPExtField = aGPExtTable.FieldItem(sFldName);
            aGPExtField.ExtProperties.Load(root, "//Project/Database/Table/Field/Attribute", ref aGPExtField.Properties, true);
            return true;
        }

        public bool DeleteExtension(string sName)
        {
            return Project.DeleteExtension(sName);
        }

        public bool AddCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key, string sCode)
        {
            if (Project.AddScript(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript aGPCustomScript = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
                aGPCustomScript.ScriptCode = sCode;
                return true;
            }
            return false;
        }

        public string GetCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key)
        {
            if (Project.ScriptExist(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript aGPCustomScript = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
                return aGPCustomScript.ScriptCode;
            }
            return string.Empty;
        }

        public bool UpdateCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key, string sCode)
        {
            if (Project.ScriptExist(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript aGPCustomScript = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
                aGPCustomScript.ScriptCode = sCode;
                return true;
            }
            return false;
        }

        public bool DeleteCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key)
        {
            return Project.DeleteScript(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
        }

        public string LoadCodeBase(string sScriptType, string sCodeType, string sName, string sLanguage)
        {
            return Project.CodeBase.CodeSource(sScriptType, sCodeType, sName, sLanguage);
        }

        public bool CodeBaseExist(string sScriptType, string sCodeType, string sName, string sLanguage)
        {
            return Project.CodeBase.CodeExist(sScriptType, sCodeType, sName, sLanguage);
        }

        public string LoadCustomScriptCode(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key)
        {
            AGPCustomScript aGPCustomScript = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
            if (aGPCustomScript != null)
            {
                return aGPCustomScript.ScriptCode;
            }
            return string.Empty;
        }

        public void LoadDB(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
        {
            if (DBCnt != 0)
            {
                Project.ProjErr = "Database already loaded.";
            }
            else
            {
                string text = string.Empty;
                switch (sDbType.ToUpperInvariant())
                {
                    case "MYSQL":
                    case "POSTGRESQL":
                    case "ORACLE":
                        if (string.IsNullOrEmpty(sDbName))
                        {
                            Project.ProjErr = "Invalid DBName specified.";
                            return;
                        }
                        break;
                    case "ACCESS":
                        if (string.IsNullOrEmpty(sPhyPath))
                        {
                            Project.ProjErr = "Invalid database path.";
                            return;
                        }
                        sDbName = text = common.GetFileNameWithoutExtension(sPhyPath);
                        break;
                    case "SQLITE":
                        if (string.IsNullOrEmpty(sPhyPath))
                        {
                            Project.ProjErr = "Invalid database path.";
                            return;
                        }
                        sDbName = text = common.GetFileNameWithoutExtension(sPhyPath);
                        break;
                    case "ODBC":
                        text = ((!string.IsNullOrEmpty(sDbName)) ? sDbName : "ODBC");
                        if (string.IsNullOrEmpty(sConnStr))
                            sConnStr = "dsn=" + sDbName + ";uid=" + sUID + ";pwd=" + sPwd;
                        break;
                    default:
                        if (string.IsNullOrEmpty(sConnStr))
                        {
                            Project.ProjErr = "Invalid connection string specified.";
                            return;
                        }
                        text = ((string.IsNullOrEmpty(sDbName)) ? "DB" : sDbName);
                        break;

                }
                LoadBootstrapSettings();
                string dBID = "DB";
                Project.DB.DBID = dBID;
                Project.DB.DBName = text;
                Project.DB.DBType = sDbType;
                Project.XMLEncoding = sEncoding;
                if (Project.DB.LoadDb(sDbName, sDbType, sPath, sPhyPath, bUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "", "") != 0)
                {
                    Project.DB.DBID = "";
                    Project.DB.DBName = "";
                    if (string.IsNullOrEmpty(Project.ProjErr))
                        Project.ProjErr = "Load Database failed.";
                }
                else
                {
                    LoadDefaultExtensions();
                    SyncMenu();
                    Project.ProjErr = string.Empty;
                }
            }
        }
    }
}
