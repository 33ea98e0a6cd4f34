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
        /// <summary>
        /// Backed by AGPVars.PROJ and not by an instance field. AddProj and DeleteProj assign
        /// AGPVars.PROJ directly, which changes what this property returns, and assigning here
        /// replaces the project that every other member uses.
        /// </summary>
        public AGPProject Project
        {
            get { return AGPVars.PROJ; }
            set { AGPVars.PROJ = value; }
        }

        /// <summary>
        /// Reports 0 or 1, not a real count. It is 1 only when a project exists and its DB has both
        /// a non-empty name and a non-empty type. LoadDB treats nonzero as "a database is already
        /// loaded", and AddExtension attaches database-level attributes only when it is nonzero.
        /// </summary>
        public int DBCnt
        {
            get
            {
                if (Project == null || string.IsNullOrEmpty(Project.DB.DBName) || string.IsNullOrEmpty(Project.DB.DBType))
                    return 0;
                return 1;
            }
        }

        /// <summary>
        /// True only once the project's database reports at least one table. A project whose
        /// database has a name but no tables still counts as not initialised.
        /// </summary>
        public bool ProjInit
        {
            get { return Project != null && Project.DB.TableCount > 0; }
        }

        /// <summary>
        /// The null-conditional operator gives null when no project is set, so this getter and
        /// Extensions do not throw in that case.
        /// </summary>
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

        /// <summary>
        /// ProjErr, Cancelled and ProjErrDb pass straight through to the project object, so each of
        /// them needs Project to be non-null.
        /// </summary>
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

        /// <summary>
        /// Turns whatever GetV returns into a bool. A real bool is returned as it is. A string is
        /// true only when it is exactly "1". Any other value is turned into text and parsed with
        /// bool.TryParse, giving false when parsing fails. Example: the string "True" gives false
        /// because the string branch accepts only "1". The int 1 also gives false, because "1" does
        /// not parse as a bool. The empty string GetV returns for an unknown name gives false.
        /// </summary>
        internal bool GetVBoolean(string Name)
        {
            object value = GetV(Name);
            bool parsed;
            return ((!(value is bool))
                ? ((!(value is string)) ? (bool.TryParse(Convert.ToString(value), out parsed) && parsed) : (Convert.ToString(value) == "1"))
                : ((bool)value));
        }

        /// <summary>
        /// Looks for Name in three places in order and stops at the first hit. First it tries a
        /// public property of the project object through reflection, which is case-sensitive. Next
        /// it tries an entry in Project.Properties whose Id matches. Last it tries the saved
        /// "Project" setting. Only the settings path adds an entry to Properties, so a later call
        /// finds the value in the list without reading the settings again.
        /// </summary>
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
            // The cached entry gets its type from the settings and falls back to "String" when the
            // settings record none.
            string type = Project.Settings.LoadSettingType("Project", Name);
            if (string.IsNullOrEmpty(type))
            {
                type = "String";
            }
            string value = Project.Settings.LoadSettingValue("Project", Name);
            // A setting with an empty value is not cached and gives string.Empty. Callers
            // therefore cannot tell an unknown name from an empty setting, and the settings are
            // read again on each such call.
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

        /// <summary>
        /// Follows the same lookup order as GetV. A real project property receives Value converted
        /// by Convert.ChangeType to the property's type, and any exception from the conversion or
        /// the assignment gives false (for example "abc" into an int property). Any other name goes
        /// to SetProperty, and true is returned once SetProperty returns.
        /// </summary>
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

        /// <summary>
        /// Does the same first two lookups as GetV but has no settings fallback, so a name known
        /// only to the saved settings reports false here.
        /// </summary>
        private bool PropertyExists(string Name)
        {
            PropertyInfo property = Project.GetType().GetProperty(Name);
            if (property != null)
            {
                return true;
            }
            return Project.Properties.Find((AGPProject.AGProperty p) => p.Id == Name) != null;
        }

        /// <summary>
        /// Maps a value's runtime type to the type names used for stored properties. The tests are
        /// for exact types only, so short, byte, decimal, null and everything else fall through to
        /// "String". Example: 3L gives "Long" and 3.0f gives "Single".
        /// </summary>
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

        /// <summary>
        /// The type recorded in the "Project" settings wins; the value's own type is used only when
        /// no type is recorded. An existing entry keeps its original Type field, but the new value
        /// is passed to common.cData2 with the newly resolved type. Example: an existing entry with
        /// Type "Integer", no recorded setting and the value true resolves to "Boolean". The entry
        /// keeps Type "Integer" and stores cData2(true, "Boolean").
        /// </summary>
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

        /// <summary>
        /// Works like SetProperty but writes into AGPVars.Properties_Loaded and not into the
        /// project's own list. The type is still looked up in the current project's settings, so
        /// Project must be set even though the list being changed is not the project's.
        /// </summary>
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

        /// <summary>
        /// Appends to AGPVars.p_projtrace and puts a newline before every entry except when the
        /// text is exactly "". Example: "a" and then "b" gives "a", a newline, then "b".
        /// </summary>
        public void AddTrace(string str)
        {
            if (AGPVars.p_projtrace != "")
            {
                AGPVars.p_projtrace += Environment.NewLine;
            }
            AGPVars.p_projtrace += str;
        }

        /// <summary>
        /// Replaces the project with a new one and keeps its default name when strProjName is null
        /// or empty. LoadDefault runs only after AGPVars.PROJ points at the new project.
        /// </summary>
        public void AddProj(string strProjName)
        {
            AGPVars.PROJ = new AGPProject();
            if (!string.IsNullOrEmpty(strProjName))
                AGPVars.PROJ.ProjName = strProjName;
            LoadDefault();
        }

        /// <summary>
        /// Leaves a new, empty project in place and not null, so members that use Project directly
        /// still have an object after a delete. Unlike AddProj, it does not call LoadDefault.
        /// </summary>
        public void DeleteProj()
        {
            AGPVars.PROJ = null;
            AGPVars.PROJ = new AGPProject();
        }

        /// <summary>
        /// "*" expands to a source file extension for the project's language: "cs" when
        /// ProgramLanguage is exactly "C#", and "vb" for any other value, including null. Any Ext
        /// other than "*" is returned unchanged.
        /// </summary>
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

        /// <summary>
        /// Returns false without touching the extension list when sXmlFile is not found in the
        /// view-template folder. It also returns false when Extensions.Add rejects the name. On
        /// success it fills in the new entry, flags it as a view template, and takes Template from
        /// the XML's file element, which is empty when that element cannot be read.
        /// </summary>
        public bool AddViewTemplateExtension(string sName, string sXmlFile)
        {
            string viewTemplateExtensionFolder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, sXmlFile);
            if (string.IsNullOrEmpty(viewTemplateExtensionFolder))
                return false;
            if (Extensions.Add(sName))
            {
                AGPExtension extension = Extensions.Item(sName);
                extension.XmlFile = sXmlFile;
                extension.Template = ExtensionTemplateFile(viewTemplateExtensionFolder, sXmlFile);
                extension.Enabled = true;
                extension.IsViewTemplate = true;
                extension.Folder = viewTemplateExtensionFolder;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text of the first file element anywhere in the document (XPath //file). It
        /// returns string.Empty when either argument is empty, the file is missing, the XML does
        /// not parse, or the element is blank. A missing element leaves a null node, and the
        /// exception this causes is caught, so that case also ends as string.Empty.
        /// </summary>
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
                        // With no resolver, the load does not fetch external resources, such as
                        // DTDs or external entities, that the file refers to.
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

        /// <summary>
        /// Follows the same flow as AddViewTemplateExtension, but uses the edit-template folder and
        /// sets IsEditTemplate in place of IsViewTemplate.
        /// </summary>
        public bool AddEditTemplateExtension(string sName, string sXmlFile)
        {
            string editTemplateExtensionFolder = GetEditTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, sXmlFile);
            if (string.IsNullOrEmpty(editTemplateExtensionFolder))
                return false;
            if (Extensions.Add(sName))
            {
                AGPExtension extension = Extensions.Item(sName);
                extension.XmlFile = sXmlFile;
                extension.Template = ExtensionTemplateFile(editTemplateExtensionFolder, sXmlFile);
                extension.Enabled = true;
                extension.IsEditTemplate = true;
                extension.Folder = editTemplateExtensionFolder;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses Project.AddExtension and Project.ExtensionItem, not the Extensions collection used
        /// by the template variants. The return value means "added with a folder that was found".
        /// When neither extension folder holds sXmlFile, a new name is still added without a folder
        /// and with the given template, but the method returns false.
        /// </summary>
        public bool AddExtension(string sName, string sTemplate, string sXmlFile)
        {
            string extensionFolder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, sXmlFile);
            if (string.IsNullOrEmpty(extensionFolder))
            {
                if (Project.AddExtension(sName))
                {
                    AGPExtension extension = Project.ExtensionItem(sName);
                    extension.Template = sTemplate;
                    extension.XmlFile = sXmlFile;
                    extension.Enabled = true;
                }
                return false;
            }
            if (Project.AddExtension(sName))
            {
                AGPExtension extension = Project.ExtensionItem(sName);
                extension.Template = sTemplate;
                extension.Folder = extensionFolder;
                extension.XmlFile = sXmlFile;
                extension.Enabled = true;
                if (!string.IsNullOrEmpty(sXmlFile))
                {
                    string path = common.ProperFolderName(extension.Folder) + sXmlFile;
                    // Every step below depends on the parsed XML. Any exception is swallowed and
                    // the method still returns true, keeping whatever attributes were attached
                    // before the failure.
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(path);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        XmlNode xmlNode = documentElement.SelectSingleNode("//file");
                        // A non-empty file element in the XML overrides the sTemplate argument
                        // passed in.
                        if (!string.IsNullOrEmpty(xmlNode.InnerText))
                            extension.Template = xmlNode.InnerText;
                        AGPExtProj extProj = extension.PROJ;
                        xmlNode = documentElement.SelectSingleNode("//Project");
                        string condition = common.LoadNodeCondition(xmlNode);
                        // Project-level attributes are loaded only when CheckCond accepts the
                        // //Project node's condition. The ref argument lets Load assign
                        // extProj.Properties itself.
                        if (CheckCond(condition, null))
                        {
                            extProj.ExtProperties.Load(documentElement, "//Project/Attribute", ref extProj.Properties, true);
                        }
                        // Database, table, chart and field attributes are attached only when a
                        // database is loaded, that is, when DBCnt is 1.
                        if (DBCnt != 0)
                        {
                            AGPExtDb extDb = extProj.DB;
                            xmlNode = documentElement.SelectSingleNode("//Project/Database");
                            condition = common.LoadNodeCondition(xmlNode);
                            if (CheckCond(condition, null))
                            {
                                extDb.ExtProperties.Load(documentElement, "//Project/Database/Attribute", ref extDb.Properties, true);
                            }
                            xmlNode = documentElement.SelectSingleNode("//Project/Database/Table");
                            if (xmlNode != null)
                            {
                                // Only tables with TblLoaded set are extended. When the XML
                                // defines table attributes and AddExtendedTable returns false for
                                // a table, that table's charts and fields are skipped too. When
                                // the XML defines no table attributes, charts and fields are
                                // processed without a table step.
                                foreach (AGPTable item in Project.DB._Tables)
                                {
                                    if (!item.TblLoaded)
                                        continue;
                                    // This query does not depend on the current table, so every
                                    // iteration selects the same node list.
                                    XmlNodeList xmlNodeList = documentElement.SelectNodes("//Project/Database/Table/Attribute");
                                    if (xmlNodeList.Count > 0)
                                    {
                                        if (!AddExtendedTable(sName, item.TblName, documentElement))
                                        {
                                            continue;
                                        }
                                    }
                                    xmlNode = documentElement.SelectSingleNode("//Project/Database/Table/Chart");
                                    if (xmlNode != null)
                                    {
                                        // The result of AddExtendedChart for each chart is
                                        // ignored. Charts whose condition fails or whose entry is
                                        // refused are simply left without extended attributes.
                                        foreach (AGPChart chart in item._Charts)
                                        {
                                            AddExtendedChart(sName, item.TblName, chart.ChartName, documentElement);
                                        }
                                    }
                                    xmlNode = documentElement.SelectSingleNode("//Project/Database/Table/Field");
                                    if (xmlNode != null)
                                    {
                                        // Fields are handled the same way as charts:
                                        // AddExtendedField is called for each field and its result
                                        // is ignored.
                                        foreach (AGPField field in item._Fields)
                                        {
                                            AddExtendedField(sName, item.TblName, field.FldName, documentElement);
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

        /// <summary>
        /// Tries two candidate folders in order and returns the first one that contains sXmlFile.
        /// The first candidate is the ExtensionFolder default, or failing that the SourceFolder
        /// value under HKCU\Software\&lt;product&gt;\&lt;version&gt;\Extensions. The second is
        /// ExtensionFolder2, or failing that SourceFolder2. bAlwaysLoadFromRegistry skips both
        /// defaults and reads the HKCU values directly. An empty result means neither location
        /// holds the file.
        /// </summary>
        private string GetExtensionFolder(string sProductName, string sProductVer, string sXmlFile, bool bAlwaysLoadFromRegistry = false)
        {
            string folder = bAlwaysLoadFromRegistry ? string.Empty : common.LoadRegDefault("ExtensionFolder");
            string sClass = "Software\\" + sProductName + "\\" + sProductVer + "\\Extensions";
            if (string.IsNullOrEmpty(folder))
            {
                // common.reg_ValueKey is assigned before each HKCU read and keeps the last key
                // name after this method returns.
                common.reg_ValueKey = "SourceFolder";
                folder = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (!string.IsNullOrEmpty(folder) && File.Exists(common.ProperFolderName(folder) + sXmlFile))
                return folder;
            folder = bAlwaysLoadFromRegistry ? string.Empty : common.LoadRegDefault("ExtensionFolder2");
            if (string.IsNullOrEmpty(folder))
            {
                common.reg_ValueKey = "SourceFolder2";
                folder = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (!string.IsNullOrEmpty(folder) && File.Exists(common.ProperFolderName(folder) + sXmlFile))
                return folder;
            return string.Empty;
        }

        /// <summary>
        /// Has a single candidate folder: the CustomViewTagsFolder default, or failing that the
        /// value of the same name under the product's HKCU Extensions key. That folder is returned
        /// only when sXmlFile exists in it.
        /// </summary>
        private string GetViewTemplateExtensionFolder(string sProductName, string sProductVer, string sXmlFile)
        {
            string folder = common.LoadRegDefault("CustomViewTagsFolder");
            if (string.IsNullOrEmpty(folder))
            {
                string sClass = "Software\\" + sProductName + "\\" + sProductVer + "\\Extensions";
                common.reg_ValueKey = "CustomViewTagsFolder";
                folder = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (File.Exists(common.ProperFolderName(folder) + sXmlFile))
                return folder;
            return string.Empty;
        }

        /// <summary>
        /// Mirrors GetViewTemplateExtensionFolder, but uses the CustomEditTagsFolder default and
        /// registry value.
        /// </summary>
        private string GetEditTemplateExtensionFolder(string sProductName, string sProductVer, string sXmlFile)
        {
            string folder = common.LoadRegDefault("CustomEditTagsFolder");
            if (string.IsNullOrEmpty(folder))
            {
                string sClass = "Software\\" + sProductName + "\\" + sProductVer + "\\Extensions";
                common.reg_ValueKey = "CustomEditTagsFolder";
                folder = common.LoadRegValue("HKCU", sClass, common.reg_ValueKey);
            }
            if (File.Exists(common.ProperFolderName(folder) + sXmlFile))
                return folder;
            return string.Empty;
        }

        /// <summary>
        /// Reads the extension's XML from disk again on every call. It finds the first Attribute
        /// under the node-type path whose name attribute equals sAttName, and returns its default
        /// passed through common.cData with its type, using "String" when the type is absent.
        /// sNodeType is matched without regard to case, and an unknown node type falls back to the
        /// project path. Example: "Table" with "width" searches //Project/Database/Table/Attribute
        /// for name="width".
        /// </summary>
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
            string name = string.Empty;
            string type = string.Empty;
            string value = string.Empty;
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null)
            {
                string path = common.ProperFolderName(extension.Folder) + extension.XmlFile;
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(path);
                    XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes(xpath);
                    foreach (XmlNode item in xmlNodeList)
                    {
                        name = common.GetNodeAtt(item, "name");
                        if (name == sAttName)
                        {
                            type = common.GetNodeAtt(item, "type");
                            if (string.IsNullOrEmpty(type))
                                type = "String";
                            value = common.GetNodeAtt(item, "default");
                            break;
                        }
                    }
                    // When no attribute matches, cData is still called, with an empty value and an
                    // empty type. null is returned only when the extension is unknown or reading
                    // the XML throws.
                    return common.cData(value, type);
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false without throwing when the extension, its PROJ, or its project-level
        /// attribute set is missing. Otherwise the value goes to the project-level Properties
        /// through ExtProperties.SetProperty.
        /// </summary>
        public bool SetExtProjAtt(string sExtName, string sAttName, object val)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ != null && extension.PROJ.ExtProperties != null)
            {
                extension.PROJ.ExtProperties.SetProperty(ref extension.PROJ.Properties, sAttName, val);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null both for an unknown extension and for an attribute that PropertyExists does
        /// not find in the project-level Properties.
        /// </summary>
        public object GetExtProjAtt(string sExtName, string sAttName)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ.ExtProperties.PropertyExists(extension.PROJ.Properties, sAttName))
            {
                return extension.PROJ.ExtProperties.GetProperty(extension.PROJ.Properties, sAttName);
            }
            return null;
        }

        /// <summary>
        /// Takes the value as a string, whereas the project, table, chart and field setters take
        /// object.
        /// </summary>
        public bool SetExtDbAtt(string sExtName, string sAttName, string val)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ != null && extension.PROJ.DB != null && extension.PROJ.DB.ExtProperties != null)
            {
                extension.PROJ.DB.ExtProperties.SetProperty(ref extension.PROJ.DB.Properties, sAttName, val);
                return true;
            }
            return false;
        }

        public object GetExtDbAtt(string sExtName, string sAttName)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ.DB.ExtProperties.PropertyExists(extension.PROJ.DB.Properties, sAttName))
            {
                return extension.PROJ.DB.ExtProperties.GetProperty(extension.PROJ.DB.Properties, sAttName);
            }
            return null;
        }

        /// <summary>
        /// The table must exist in the project's DB. When the extension has no entry for it yet,
        /// the XML is reloaded and AddExtendedTable tries to create one, and any load error is
        /// swallowed. When the entry is still missing, for example because the table condition
        /// failed, the result is false.
        /// </summary>
        public bool SetExtTblAtt(string sExtName, string sTblName, string sAttName, object val)
        {
            if (Project.DB.TableItem(sTblName) == null)
                return false;
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null)
            {
                AGPExtDb extDb = extension.PROJ.DB;
                if (!extDb.TableExist(sTblName))
                {
                    string path = common.ProperFolderName(extension.Folder) + extension.XmlFile;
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
                AGPExtTable extTable = extDb.TableItem(sTblName);
                if (extTable != null)
                {
                    extTable.ExtProperties.SetProperty(ref extTable.Properties, sAttName, val);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only reads and never creates extension entries. It returns null until a setter or
        /// AddExtension has added the table to the extension's DB.
        /// </summary>
        public object GetExtTblAtt(string sExtName, string sTblName, string sAttName)
        {
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return null;
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ.DB.TableExist(sTblName))
            {
                return extension.PROJ.DB.TableItem(sTblName).ExtProperties.GetProperty(extension.PROJ.DB.TableItem(sTblName).Properties, sAttName);
            }
            return null;
        }

        /// <summary>
        /// Uses the same lazy creation as SetExtTblAtt, one level deeper. The table entry is
        /// created first if needed, then the chart entry, each from its own fresh load of the XML.
        /// Both the table and the chart must exist in the project.
        /// </summary>
        public bool SetExtChartAtt(string sExtName, string sTblName, string sChartName, string sAttName, object val)
        {
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return false;
            AGPChart chart = table.ChartItem(sChartName);
            if (chart == null)
            {
                return false;
            }
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null)
            {
                AGPExtDb extDb = extension.PROJ.DB;
                if (!extDb.TableExist(sTblName))
                {
                    string path = common.ProperFolderName(extension.Folder) + extension.XmlFile;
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
                AGPExtTable extTable = extDb.TableItem(sTblName);
                if (extTable != null)
                {
                    if (!extTable.ChartExist(sChartName))
                    {
                        // The XML is loaded a second time here; the document from the table step
                        // is not reused.
                        string path = common.ProperFolderName(extension.Folder) + extension.XmlFile;
                        try
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.XmlResolver = null;
                            xmlDocument.Load(path);
                            XmlNode documentElement = xmlDocument.DocumentElement;
                            AddExtendedChart(sExtName, sTblName, sChartName, documentElement);
                        }
                        catch
                        {
                        }
                    }
                    AGPExtChart extChart = extTable.ChartItem(sChartName);
                    if (extChart != null)
                    {
                        extChart.ExtProperties.SetProperty(ref extChart.Properties, sAttName, val);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only reads. It returns null unless the project table and chart exist and the extension
        /// already holds entries for both.
        /// </summary>
        public object GetExtChartAtt(string sExtName, string sTblName, string sChartName, string sAttName)
        {
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return null;
            AGPChart chart = table.ChartItem(sChartName);
            if (chart == null)
                return null;
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ.DB.TableExist(sTblName) && extension.PROJ.DB.TableItem(sTblName).ChartExist(sChartName))
            {
                AGPExtChart extChart = extension.PROJ.DB.TableItem(sTblName).ChartItem(sChartName);
                return extChart.ExtProperties.GetProperty(extChart.Properties, sAttName);
            }
            return null;
        }

        /// <summary>
        /// Follows the same lazy two-step creation as SetExtChartAtt, first the extension table
        /// entry and then the field entry. Both the table and the field must exist in the project.
        /// </summary>
        public bool SetExtFldAtt(string sExtName, string sTblName, string sFldName, string sAttName, object val)
        {
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return false;
            AGPField field = table.FieldItem(sFldName);
            if (field == null)
            {
                return false;
            }
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null)
            {
                AGPExtDb extDb = extension.PROJ.DB;
                if (!extDb.TableExist(sTblName))
                {
                    string path = common.ProperFolderName(extension.Folder) + extension.XmlFile;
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
                AGPExtTable extTable = extDb.TableItem(sTblName);
                if (extTable != null)
                {
                    if (!extTable.FieldExist(sFldName))
                    {
                        string path = common.ProperFolderName(extension.Folder) + extension.XmlFile;
                        try
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.XmlResolver = null;
                            xmlDocument.Load(path);
                            XmlNode documentElement = xmlDocument.DocumentElement;
                            AddExtendedField(sExtName, sTblName, sFldName, documentElement);
                        }
                        catch
                        {
                        }
                    }
                    AGPExtField extField = extTable.FieldItem(sFldName);
                    if (extField != null)
                    {
                        extField.ExtProperties.SetProperty(ref extField.Properties, sAttName, val);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only reads. It returns null unless the project table and field exist and the extension
        /// already holds entries for both.
        /// </summary>
        public object GetExtFldAtt(string sExtName, string sTblName, string sFldName, string sAttName)
        {
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return null;
            AGPField field = table.FieldItem(sFldName);
            if (field == null)
                return null;
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension != null && extension.PROJ.DB.TableExist(sTblName) && extension.PROJ.DB.TableItem(sTblName).FieldExist(sFldName))
            {
                return extension.PROJ.DB.TableItem(sTblName).FieldItem(sFldName).ExtProperties.GetProperty(extension.PROJ.DB.TableItem(sTblName).FieldItem(sFldName).Properties, sAttName);
            }
            return null;
        }

        /// <summary>
        /// Selects sTblName as the current table through SetTableItem before CheckCond evaluates
        /// the table node's condition, so that selection is in place during the check. The
        /// selection stays set even when the method returns false. Callers may pass any node of the
        /// document as root, because every XPath here starts with //.
        /// </summary>
        private bool AddExtendedTable(string sExtName, string sTblName, XmlNode root)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension == null)
                return false;
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return false;
            XmlNode xmlNode = root.SelectSingleNode("//Project/Database/Table");
            string condition = common.LoadNodeCondition(xmlNode);
            Project.DB.SetTableItem(table.TblName);
            if (!CheckCond(condition, null))
                return false;
            // Returns false when the extension DB's AddTable refuses the table. Only after it is
            // accepted are the table-level attributes loaded into the new entry's Properties.
            if (!extension.PROJ.DB.AddTable(sTblName))
                return false;
            AGPExtTable extTable = extension.PROJ.DB.TableItem(table.TblName);
            extTable.ExtProperties.Load(root, "//Project/Database/Table/Attribute", ref extTable.Properties, true);
            return true;
        }

        /// <summary>
        /// Selects both the table and the chart before the chart node's condition is checked. Then
        /// it adds the table through AddTable and the chart under it, and returns false if either
        /// add is refused.
        /// </summary>
        private bool AddExtendedChart(string sExtName, string sTblName, string sChartName, XmlNode root)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension == null)
                return false;
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return false;
            AGPChart chart = table.ChartItem(sChartName);
            if (chart == null)
                return false;
            XmlNode xmlNode = root.SelectSingleNode("//Project/Database/Table/Chart");
            string condition = common.LoadNodeCondition(xmlNode);
            Project.DB.SetTableItem(table.TblName);
            table.SetChartItem(chart.ChartName);
            if (!CheckCond(condition, null))
                return false;
            if (!extension.PROJ.DB.AddTable(sTblName))
                return false;
            AGPExtTable extTable = extension.PROJ.DB.TableItem(sTblName);
            if (!extTable.AddChart(sChartName))
                return false;
            AGPExtChart extChart = extTable.ChartItem(sChartName);
            extChart.ExtProperties.Load(root, "//Project/Database/Table/Chart/Attribute", ref extChart.Properties, true);
            return true;

        }

        /// <summary>
        /// Follows the same pattern as AddExtendedChart for fields. It selects the table and the
        /// field, checks the field node's condition, adds the table and then the field entry, and
        /// loads the field attributes.
        /// </summary>
        private bool AddExtendedField(string sExtName, string sTblName, string sFldName, XmlNode root)
        {
            AGPExtension extension = Project.ExtensionItem(sExtName);
            if (extension == null)
                return false;
            AGPTable table = Project.DB.TableItem(sTblName);
            if (table == null)
                return false;
            AGPField field = table.FieldItem(sFldName);
            if (field == null)
                return false;
            XmlNode xmlNode = root.SelectSingleNode("//Project/Database/Table/Field");
            string condition = common.LoadNodeCondition(xmlNode);
            Project.DB.SetTableItem(table.TblName);
            table.SetFieldItem(field.FldName);
            if (!CheckCond(condition, null))
                return false;
            if (!extension.PROJ.DB.AddTable(sTblName))
                return false;
            AGPExtTable extTable = extension.PROJ.DB.TableItem(sTblName);
            if (!extTable.AddField(sFldName))
                return false;
            AGPExtField extField = extTable.FieldItem(sFldName);
            extField.ExtProperties.Load(root, "//Project/Database/Table/Field/Attribute", ref extField.Properties, true);
            return true;
        }

        public bool DeleteExtension(string sName)
        {
            return Project.DeleteExtension(sName);
        }

        /// <summary>
        /// Scripts are identified by all seven key arguments together. The code is set only when
        /// AddScript returns true. UpdateCustomScript is the way to change the code of a script
        /// that ScriptExist finds.
        /// </summary>
        public bool AddCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key, string sCode)
        {
            if (Project.AddScript(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript script = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
                script.ScriptCode = sCode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns string.Empty when no script matches all seven keys.
        /// </summary>
        public string GetCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key)
        {
            if (Project.ScriptExist(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript script = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
                return script.ScriptCode;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false and changes nothing when ScriptExist finds no script for the seven keys;
        /// it never adds a script.
        /// </summary>
        public bool UpdateCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key, string sCode)
        {
            if (Project.ScriptExist(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key))
            {
                AGPCustomScript script = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
                script.ScriptCode = sCode;
                return true;
            }
            return false;
        }

        public bool DeleteCustomScript(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key)
        {
            return Project.DeleteScript(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
        }

        /// <summary>
        /// The code base is keyed by four arguments only: script type, code type, name and
        /// language. It does not use the control ID or the two level keys that custom scripts use.
        /// </summary>
        public string LoadCodeBase(string sScriptType, string sCodeType, string sName, string sLanguage)
        {
            return Project.CodeBase.CodeSource(sScriptType, sCodeType, sName, sLanguage);
        }

        public bool CodeBaseExist(string sScriptType, string sCodeType, string sName, string sLanguage)
        {
            return Project.CodeBase.CodeExist(sScriptType, sCodeType, sName, sLanguage);
        }

        /// <summary>
        /// Gives the same result as GetCustomScript, but tests ScriptItem's result for null in
        /// place of calling ScriptExist.
        /// </summary>
        public string LoadCustomScriptCode(string sScriptType, string sCodeType, string sName, string sLanguage, string sCtrlID, string sL1Key, string sL2Key)
        {
            AGPCustomScript script = Project.ScriptItem(sScriptType, sCodeType, sName, sLanguage, sCtrlID, sL1Key, sL2Key);
            if (script != null)
            {
                return script.ScriptCode;
            }
            return string.Empty;
        }

        /// <summary>
        /// Allows only one database per project: when DBCnt is already 1, only ProjErr is set. The
        /// checks depend on sDbType, which is upper-cased so its case does not matter. MySQL,
        /// PostgreSQL and Oracle need sDbName. Access and SQLite need sPhyPath and take the name
        /// from the file name. ODBC builds a DSN connection string when none is given. Any other
        /// type needs sConnStr.
        /// </summary>
        public void LoadDB(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
        {
            if (DBCnt != 0)
            {
                Project.ProjErr = "Database already loaded.";
            }
            else
            {
                string projDbName = string.Empty;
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
                        sDbName = projDbName = common.GetFileNameWithoutExtension(sPhyPath);
                        break;
                    case "SQLITE":
                        if (string.IsNullOrEmpty(sPhyPath))
                        {
                            Project.ProjErr = "Invalid database path.";
                            return;
                        }
                        sDbName = projDbName = common.GetFileNameWithoutExtension(sPhyPath);
                        break;
                    case "ODBC":
                        // ODBC falls back to the project name "ODBC". Example: sDbName "Sales",
                        // sUID "u", sPwd "p" and an empty sConnStr give "dsn=Sales;uid=u;pwd=p".
                        projDbName = ((!string.IsNullOrEmpty(sDbName)) ? sDbName : "ODBC");
                        if (string.IsNullOrEmpty(sConnStr))
                            sConnStr = "dsn=" + sDbName + ";uid=" + sUID + ";pwd=" + sPwd;
                        break;
                    default:
                        if (string.IsNullOrEmpty(sConnStr))
                        {
                            Project.ProjErr = "Invalid connection string specified.";
                            return;
                        }
                        // For any other type, the project name falls back to "DB" when sDbName is
                        // empty.
                        projDbName = ((string.IsNullOrEmpty(sDbName)) ? "DB" : sDbName);
                        break;

                }
                // LoadBootstrapSettings runs and the project's DB ID, name, type and the XML
                // encoding are set before LoadDb is called.
                LoadBootstrapSettings();
                Project.DB.DBID = "DB";
                Project.DB.DBName = projDbName;
                Project.DB.DBType = sDbType;
                Project.XMLEncoding = sEncoding;
                // A nonzero result from LoadDb means failure. ID and name are then cleared, which
                // puts DBCnt back to 0 so a later LoadDB can try again, while DBType and
                // XMLEncoding stay set. An error LoadDb wrote into ProjErr is kept; otherwise a
                // generic message is stored.
                if (Project.DB.LoadDb(sDbName, sDbType, sPath, sPhyPath, bUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "", "") != 0)
                {
                    Project.DB.DBID = "";
                    Project.DB.DBName = "";
                    if (string.IsNullOrEmpty(Project.ProjErr))
                        Project.ProjErr = "Load Database failed.";
                }
                else
                {
                    // Default extensions are loaded and the menu is synced only after a successful
                    // load. ProjErr is cleared last, so an error left over from an earlier call
                    // does not survive a success.
                    LoadDefaultExtensions();
                    SyncMenu();
                    Project.ProjErr = string.Empty;
                }
            }
        }
    }
}
