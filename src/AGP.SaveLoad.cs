/*
 * Keeps a loaded project in step with its databases and writes it to disk. Load reads the project
 * XML through LoadProject, converting foreign or older files first. UpdateProjectSettings then
 * numbers every item, and Load optionally syncs with the database and rebuilds menus through
 * SyncMenu. Save sorts by those numbers, backs up the old file and serializes the project back to
 * XML. Attributes the serializer cannot map are caught by LoadUnknownAttribute and applied after
 * deserialization. Most failures land in Project.ProjErr rather than being thrown, so callers
 * check that string after each call.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Reflection;
using Microsoft.Win32;
using ewconvert.EWConverter;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DORLERO
{
	public partial class AGP
	{
		// Sync 
		#region Sync
		public void SyncLinkTable(string sTable)
		{
			// Validate
			if (DBCnt == 0) return;
			// A missing table name or an unknown link database ends the method silently, with no
			// sync item recorded.
			AGPTable TBL = Project.DB.TableItem(sTable);
			
			// Check table
			if (TBL == null) return;
			if (!Project.LinkDBExist(TBL.LinkDBID)) return;
			AGPLinkDatabase LDB = Project.LinkDBItem(TBL.LinkDBID);

			// Get schema of link database
			Project.LinkDBSchema = new AGPDatabase();
			Project.LinkDBSchema.DBLoadSchema = true;
			// The schema load is limited to TBL.LinkTableName, so on success the schema should
			// hold at most that one table; a nonzero return means failure, and the reason is in
			// Project.ProjErr.
			int i = Project.LinkDBSchema.LoadDb(LDB.DBName, LDB.DBType, LDB.DBPath, LDB.DBPhyPath, LDB.DBUseServerMapPath, LDB.DBConnstr, LDB.DBSchema, LDB.DBHost, LDB.DBPort, LDB.DBUID, LDB.DBPwd, LDB.DBSID, LDB.DBConnectionMethod, LDB.DBURL, LDB.DBEncoding, TBL.LinkTableName, sTable);

			// Fail
			if (i != 0)
			{
				// The loader's reason is wrapped with the database name and type, copied to the
				// table's error and sync message, and then cleared. Clearing it keeps one failed
				// link table from stopping later steps that test ProjErr.
				Project.ProjErr = "Load link database " + LDB.DBName + "(" + LDB.DBType + ") failed. Reason: " + Project.ProjErr;
				TBL.TblCustomError = "Database (" + TBL.LinkDBID + "): " + Project.ProjErr;
				TBL.TblSyncMessage = TBL.TblCustomError;
				AddSyncItem("C", TBL.TblType, TBL.TblName, string.Empty, TBL.TblSyncMessage, "", "");
				Project.ProjErr = string.Empty;
			}

			// OK
			else
			{
				// A successful load with zero tables means the linked table name was not found in
				// that database.
				if (Project.LinkDBSchema.TableCount < 1)
				{
					TBL.TblCustomError = "Table not found in link database (" + LDB.DBName + ")";
					TBL.TblSyncMessage = TBL.TblCustomError;
					AddSyncItem("C", TBL.TblType, TBL.TblName, string.Empty, TBL.TblSyncMessage, "", "");
				}
				else
				{
					// The lookup is 1-based, so this takes the only table the restricted load
					// returned.
					AGPTable SchemaTbl = Project.LinkDBSchema.TableSeq(1);
					// Sync table structure
					SyncLinkTable(ref TBL, SchemaTbl);

					// Sync reports that reference current table
					if (AGPVars.SyncType != "ALL") // Will call SyncAllReports separately for All
					{
						// Reports built on this table are resynced at once. A full sync skips this
						// step because SyncAllReports resyncs every report afterwards.
						foreach (AGPTable TBLR in Project.DB._Tables)
						{
							if (TBLR.TblType == "REPORT" && TBLR.TblRptSrc == TBL.TblName)
								SyncReport(TBLR.TblName);
						}
					}

					// The schema is dropped only on this path; on the two failure paths
					// LinkDBSchema keeps the object created above.
					Project.LinkDBSchema = null;
				}
			}
		}

		/// <summary>
		/// Resyncs every report-type table while a status window is shown, then resets the current
		/// table pointer to the first table.
		/// </summary>
		private void SyncAllReports()
		{
			string titlestr = "Synchronizing Reports";
			AGPVars.STATUS.ShowStatus2(lhWnd, titlestr);
			AGPVars.STATUS.DispStatus("Please wait...");
			foreach (AGPTable TBL in Project.DB._Tables)
			{
				if (TBL.TblType == "REPORT")
					SyncReport(TBL.TblName);
			}
			Project.DB.SetTableSeq(1);
			AGPVars.STATUS.CloseStatus();
		}

		/// <summary>
		/// Rebuilds a report's field list from its source table. Custom and dashboard reports are
		/// left alone, and a missing or failed source only records an error. Otherwise matched
		/// fields get the source schema, new source fields are added, and remaining non-custom
		/// fields are deleted.
		/// </summary>
		public void SyncReport(string sTable)
		{
			// Validate
			if (DBCnt == 0) return;
			AGPTable TBL = Project.DB.TableItem(sTable);
			if (TBL == null) return;
			if (TBL.TblReportType == "custom") return;
			if (TBL.TblReportType == "dashboard") return;

			// Check source table	
			if (!Project.DB.TableExist(TBL.TblRptSrc))
			{
				TBL.TblCustomError = "Source Table not found";
				TBL.TblSyncMessage = TBL.TblCustomError;
				AddSyncItem("C", TBL.TblType, TBL.TblName, string.Empty, TBL.TblSyncMessage, "", "");
			}
			else
			{
				AGPTable TBLS = Project.DB.TableItem(TBL.TblRptSrc);
				// A source table that failed its own sync is not copied, so its error does not
				// spread into the report's fields.
				if (!string.IsNullOrEmpty(TBLS.TblCustomError))
				{
					TBL.TblCustomError = "Source Table Error";
					TBL.TblSyncMessage = TBL.TblCustomError;
					AddSyncItem("C", TBL.TblType, TBL.TblName, string.Empty, TBL.TblSyncMessage, "", "");
				}
				else
				{
					// Sync table structure
					CopyTableSchema(ref TBL, TBLS, false);
					// FldSync works as a "keep" mark. Custom fields start marked, so they survive
					// the delete pass below, and every other field starts unmarked until a source
					// field matches it.
					foreach (AGPField FLD in TBL._Fields)
					{
						if (FLD.FldIsCustom) // Custom field
							FLD.FldSync = true;
						else
							FLD.FldSync = false;
					}
					foreach (AGPField FLDS in TBLS._Fields)
					{
						if (FLDS.FldIsCustom)
							FLDS.FldSync = true;
						else
							FLDS.FldSync = false;
					}

					// Sync fields
					foreach (AGPField FLDS in TBLS._Fields)
					{
						// Fields are matched by name only. A renamed source column therefore shows
						// up as one delete plus one add.
						AGPField FLD = TBL.FieldItem(FLDS.FldName);
						if (FLD != null) // Exists
						{
							// Copy schema
							CopyFieldSchema(FLDS, ref FLD, false);
							FLD.FldAlias = FLDS.FldAlias;
							FLD.FldSourceName = FLDS.FldSourceName;
							FLD.FldSourceTable = FLDS.FldSourceTable;
							FLD.FldSourceField = FLDS.FldSourceField;
							FLD.FldSync = true;
							FLDS.FldSync = true;
						}
						else // New
						{
							// Add field
							if (TBL.AddField(FLDS.FldName))
							{
								// The field is fetched again after AddField, and its full schema
								// is copied (true). Existing fields above use false, and alias and
								// source links are copied by hand for them.
								FLD = TBL.FieldItem(FLDS.FldName);
								FLD.FldSyncMessage = "Add field";
								AddSyncItem("A", "Field", TBL.TblName, FLD.FldName, FLD.FldSyncMessage, "", "");
								FLD.FldSync = true;

								// Copy schema
								CopyFieldSchema(FLDS, ref FLD, true);
								AddFieldToExtensions(TBL.TblName, FLD.FldName);
							}
						}
					}

					// Remove field
					List<string> strFieldList = new List<string>();
					// Names are collected first and deleted after the loop because removing items
					// from _Fields while enumerating it would break the enumeration.
					foreach (AGPField FLD in TBL._Fields)
					{
						if (!FLD.FldSync)
						{
							AddSyncItem("D", "Field", TBL.TblName, FLD.FldName, "Delete field", "", "");
							strFieldList.Add(FLD.FldName);
						}
					}
					foreach (string s in strFieldList)
						TBL.DeleteField(s);

					// Sequence numbers are renumbered from 1 after the deletes, and the report's
					// error is cleared because the sync succeeded.
					TBL.SetFieldSeq(1);
					TBL.TblCustomError = string.Empty;
				}
			}
		}
		#endregion

		// Shortcut Menu
		#region Shortcut menu
		private void SyncMenu()
		{
			string s = string.Empty;
			List<int> delMenuIds = new List<int>();
			// Remove non-exist (for Table and Chart)
			foreach (AGPMenu m in Project._Menus)
			{
				if (m.MenuType == "Table" || m.MenuType == "Chart")
				{
					if (m.MenuType == "Table")
						s = m.MenuUrl;
					else if (m.MenuType == "Chart" && !string.IsNullOrEmpty(m.MenuUrl))
						s = m.MenuUrl.Split('|')[0];
					else
						s = string.Empty;

					// Check table exists
					if (!Project.DB.TableExist(s))
						delMenuIds.Add(m.MenuId);
					// Check report type
					else if (m.MenuType == "Chart" && Project.DB.TableExist(s) && Project.DB.TableItem(s).TblReportType == "dashboard")
						delMenuIds.Add(m.MenuId);
				}
			}
			// Deletion waits until the scan is over, so _Menus is not changed while it is being
			// enumerated.
			foreach (int i in delMenuIds)
				Project.DeleteMenu(i);

			// Add (for Table and Chart)
			foreach (AGPTable TBL in Project.DB._Tables)
			{
				if (TBL.TblLoaded)
				{
					if (!Project.MenuHasTable("Table", TBL.TblName))
						Project.AddMenu(-1, TBL.TblCaption, -1, false, string.Empty, string.Empty, 0, string.Empty, TBL.TblName, "Table", false, 0, TBL.TblList && TBL.TblGen, -1, ""); // Table

					// The Table menu is looked up after the possible add above, so chart menus
					// always get a parent id.
					int tid = Project.GetMenuItemByTableName("Table", TBL.TblName).MenuId;
					int c = 0;
					if (TBL.TblReportType != "dashboard")
					{
						foreach (AGPChart CH in TBL._Charts)
						{
							c += 1;
							// Chart menu order steps by 100 in chart order: the third chart of a
							// table gets 300. Charts that already have menus still advance the
							// counter.
							int menuseq = c * 100;
							if (!Project.MenuHasTable("Chart", TBL.TblName + "|" + CH.ChartName))
							{
								Project.AddMenu(-1, CH.ChartCaption, tid, false, string.Empty, string.Empty, 0, string.Empty, TBL.TblName + "|" + CH.ChartName, "Chart", false, 0, TBL.TblList && TBL.TblGen && CH.ShowChart, menuseq, ""); // Chart
							}
						}
					}
				}
			}
		}
		#endregion

		// Common methods
		#region Save to JSON file

		/// <summary>
		/// Save to JSON file
		/// </summary>
		/// <param name="jsonFile">File name</param>
		public void SaveToJsonFile(string jsonFile)
		{
			try
			{
				// Indented output is used only when the FormatJson registry value reads "true" in
				// any letter case; a missing or other value gives compact JSON.
				string s = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "FormatJson");
				bool FormatJson = !string.IsNullOrEmpty(s) && s.ToLowerInvariant() == "true";
				string json = JsonConvert.SerializeObject(Project, (FormatJson) ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None); // Serialize project
				TextWriter textWriter = new StreamWriter(jsonFile);
				textWriter.Write(json);
				textWriter.Close();
			}
			catch (System.Exception e)
			{
				Project.ProjErr = e.Message;
			}
		}
		#endregion

		// Save
		#region Save project
		public void Save(string projFile)
		{
			// Sorting must run before serialization, because the XML keeps items in list order and
			// SortSeq orders them by their Seq numbers.
			RemoveViewEditTemplates();
			ValidateProject();
			SortSeq();

			// Backup project file
			string s = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "MaxProjectBackupCount");
			// TryParse sets i to 0 when parsing fails, so the check below restores the default.
			// For example, a missing or "abc" value gives 0 and then 10, while "25" keeps 25.
			int i = 10;
			Int32.TryParse(s, out i);
			if (!(i > 0)) i = 10;
			// The previous file on disk is backed up before StreamWriter overwrites it.
			BackupProject(projFile, AGPVars.BackupFolder, i);

			// Serialize project
			XmlSerializer serializerProject = new XmlSerializer(typeof(AGPProject));
			try
			{
				// Show progress form
				string sStatus = "Saving project";
				AGPVars.STATUS.ShowStatus2(lhWnd, sStatus);
				AGPVars.STATUS.DispStatus("Please wait...");

				// Serialize project
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace stops XmlSerializer from writing
				// the default xsi and xsd namespace declarations on the root element.
				namespaces.Add("", "");
				using (TextWriter textWriter = new StreamWriter(projFile))
					serializerProject.Serialize(textWriter, Project, namespaces);

				// Reset dirty flag if save successfully
				ResetDirtyFlag();

				// Close progress form
				AGPVars.STATUS.CloseStatus();

				// The dirty flag is reset, the project committed and the current file name updated
				// only after serialization succeeds. On an exception all three stay as they were.
				CommitProject(projFile);
				AGPVars.ProjectFileName = projFile;
			}
			catch (System.Exception e)
			{
				// Close progress form
				AGPVars.STATUS.CloseStatus();
				Project.ProjErr = e.Message;
			}
		}

		private void DeleteFile(string fn)
		{
			if (File.Exists(fn)) File.Delete(fn);
		}
		#endregion

		// Phrases
		#region Save Language Phrases
		public bool SaveLanguagePhrasesToFile(string FileName)
		{
			// Only the four phrase collections are written, wrapped in their own root type, so the
			// file can be loaded back into any project.
			AGPLanguagePhrases PHRASE = new AGPLanguagePhrases();
			PHRASE.ProjectPhrases = Project.ProjectPhrases;
			PHRASE.MenuPhrases = Project.MenuPhrases;
			PHRASE.TablePhrases = Project.TablePhrases;
			PHRASE.FieldPhrases = Project.FieldPhrases;
			XmlSerializer serializerProject = new XmlSerializer(typeof(AGPLanguagePhrases));
			try
			{
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				namespaces.Add("", "");
				using (TextWriter textWriter = new StreamWriter(FileName))
					serializerProject.Serialize(textWriter, PHRASE, namespaces);
				return true;
			}
			catch (System.Exception e)
			{
				Project.ProjErr = e.Message;
				return false;
			}
			finally
			{
				PHRASE = null;
			}
		}

		public bool LoadLanguagePhrasesFromFile(string FileName)
		{
			AGPLanguagePhrases PHRASE;
			XmlSerializer serializerProj = new XmlSerializer(typeof(AGPLanguagePhrases));
			// Setting XmlResolver to null stops the reader from resolving external DTDs or
			// entities in the phrase file.
			XmlTextReader reader = new XmlTextReader(FileName);
			reader.XmlResolver = null;
			try
			{
				// If deserialization throws, no assignment runs, so the project keeps its current
				// phrases and the method returns false.
				PHRASE = (AGPLanguagePhrases)serializerProj.Deserialize(reader);
				Project.ProjectPhrases = PHRASE.ProjectPhrases;
				Project.MenuPhrases = PHRASE.MenuPhrases;
				Project.TablePhrases = PHRASE.TablePhrases;
				Project.FieldPhrases = PHRASE.FieldPhrases;
				PHRASE = null;
			}
			catch (System.Exception e)
			{
				Project.ProjErr = e.Message;
				return false;
			}
			finally
			{
				reader.Close();
			}
			return true;
		}
		#endregion

		// Dirty flag
		#region Dirty flag
		public bool IsDirty()
		{
			return AGPVars.IsDirty;
		}

		private void ResetDirtyFlag()
		{
			AGPVars.IsDirty = false;
		}
		#endregion

		// Save JS
		#region Save JS

		//Save data to file
		private void SaveDataToFile(string sFile, string sData, bool bAscii)
		{
			// An existing file is deleted first, then written with the chosen encoding. ASCII
			// turns each non-ASCII character into '?', while UTF8 keeps every character and writes
			// a byte order mark. Errors go to Project.ProjErr and are not thrown.
			try
			{
				if (File.Exists(sFile))
				{
					File.Delete(sFile);
				}

				if (bAscii) //ASCII
				{
					using (StreamWriter sw = new StreamWriter(sFile, false, Encoding.ASCII))
					{
						sw.Write(sData);
					}
				}
				else //Unicode
				{
					using (StreamWriter sw = new StreamWriter(sFile, false, Encoding.UTF8))
					{
						sw.Write(sData);
					}
				}
			}
			catch (System.Exception e)
			{
				Project.ProjErr = e.Message;
			}
		}

		/// <summary>
		/// Maps a value to "1" or "0". For example, true or "True" gives "1", null gives "0", and
		/// "abc" throws inside Convert and falls to "0".
		/// </summary>
		private string ConvertBoolean(object v)
		{
			try
			{
				return (Convert.ToBoolean(v)) ? "1" : "0";
			}
			catch
			{
				return "0";
			}
		}

		private void SaveAttribute(XmlElement elem, string Name, string Value)
		{
			// SetNamedItem replaces an attribute of the same name, so calling this twice leaves
			// only the last value.
			XmlAttribute xa = elem.OwnerDocument.CreateAttribute(Name);
			xa.InnerText = Value;
			elem.Attributes.SetNamedItem(xa);
		}

		/// <summary>
		/// Every call appends another CDATA node, so repeated calls add text and never replace it.
		/// </summary>
		private void SaveCData(XmlElement elem, string val)
		{
			XmlCDataSection xds = elem.OwnerDocument.CreateCDataSection(val);
			elem.AppendChild(xds);
		}
		#endregion

		// Load & Save helper
		#region Update project settings

		private void UpdateProjectSettings()
		{
			// Validate
			if (Project.DB == null) return;

			// Update base attributes
			foreach (AGPProject.AGProperty prop in AGPVars.Properties_Loaded)
				SetV(prop.Id, prop.Value);

			// Load settings from registry
			Project.Settings.Load(ref Project.Properties);

			// Update seq for tables, charts, fields, link databases
			int tblSeq = 0;
			foreach (AGPTable TBL in Project.DB._Tables)
			{
				tblSeq += 1;
				TBL.TblSeq = tblSeq;
				int chartSeq = 0;
				foreach (AGPChart CH in TBL._Charts)
				{
					chartSeq += 1;
					CH.ChartSeq = chartSeq;
					int trendSeq = 0;
					foreach (AGPTrendline TL in CH._Trendlines)
					{
						trendSeq += 1;
						TL.TrendSeq = trendSeq;
					}
				}
				int fldSeq = 0;
				foreach (AGPField FLD in TBL._Fields)
				{
					fldSeq += 1;
					FLD.FldSeq = fldSeq;
				}

				// A table counts as loaded unless dynamic loading is on and it has no fields yet.
				// For example, with DynamicLoadDB on, a table with 0 fields stays unloaded.
				if (!TBL.TblLoaded)
				{
					if (!Project.DynamicLoadDB || fldSeq > 0)
						TBL.TblLoaded = true;
				}
			}
			int ldbSeq = 0;
			foreach (AGPLinkDatabase LDB in Project.LinkDBs)
			{
				ldbSeq += 1;
				LDB.DBSeq = ldbSeq;
				LDB.DBVar = LDB.DBID;
			}

			// Load Extension
			int extSeq = 0;
			foreach (AGPExtension EXT in Project._Extensions)
			{
				extSeq += 1;
				EXT.Seq = extSeq;
				// The extension folder comes from the product name, product version and the
				// extension's XML file.
				EXT.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, EXT.XmlFile, false);

				// Load data to project
				if (!String.IsNullOrEmpty(EXT.XmlFile))
				{
					string sFolder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, EXT.XmlFile, false);
					if (!String.IsNullOrEmpty(sFolder))
					{
						string sFile = common.ProperFolderName(sFolder) + EXT.XmlFile;
						try
						{
							XmlDocument xmlDoc = new XmlDocument();
							xmlDoc.XmlResolver = null;
							xmlDoc.Load(sFile);
							XmlNode xmlNode = xmlDoc.DocumentElement;
							// Values are read from the extension's own XML file by XPath. Any
							// failure to find or parse that file is ignored, so the extension
							// keeps only the attributes captured during deserialization.
							EXT.PROJ.ExtProperties.Load(xmlNode, "//Project/Attribute", ref EXT.PROJ.Properties, false);
							EXT.PROJ.DB.ExtProperties.Load(xmlNode, "//Project/Database/Attribute", ref EXT.PROJ.DB.Properties, false);
							foreach (AGPExtTable TBE in EXT.PROJ.DB._Tables)
							{
								TBE.ExtProperties.Load(xmlNode, "//Project/Database/Table/Attribute", ref TBE.Properties, false);
								foreach (AGPExtField FLD in TBE._Fields)
								{
									FLD.ExtProperties.Load(xmlNode, "//Project/Database/Table/Field/Attribute", ref FLD.Properties, false);
								}
							}
						}
						catch
						{
						}
					}
				}
			}
			int mdSeq = 0;
			foreach (AGPMasterDetail MasterDetail in Project.MasterDetails)
			{
				mdSeq += 1;
				MasterDetail.Seq = mdSeq;
			}
			int scriptSeq = 0;
			foreach (AGPCustomScript CustomScript in Project.CustomScripts)
			{
				scriptSeq += 1;
				CustomScript.Seq = scriptSeq;
			}
		}

		/// <summary>
		/// Orders charts, fields and tables by their Seq numbers, reversing the sequential
		/// numbering done on load so any renumbering during editing is reflected in saved order.
		/// </summary>
		private void SortSeq()
		{
			// Validate
			if (Project.DB == null) return;

			// Sort
			foreach (AGPTable TBL in Project.DB._Tables)
			{
				TBL._Charts.Sort(delegate(AGPChart x, AGPChart y) { return x.ChartSeq.CompareTo(y.ChartSeq); });
				TBL._Fields.Sort(delegate(AGPField x, AGPField y) { return x.FldSeq.CompareTo(y.FldSeq); });
			}
			Project.DB._Tables.Sort(delegate(AGPTable x, AGPTable y) { return x.TblSeq.CompareTo(y.TblSeq); });
		}
		#endregion

		// Load & Save
		#region Load & Save
		public void Load(string projFile, bool Sync)
		{
			// Validate
			if (ProjInit)
			{
				// A second Load on an already initialized project is refused; the caller sees only
				// ProjErr.
				Project.ProjErr = "Project already loaded.";
				return;
			}

			// Load project settings from RCD_Default
			LoadDefault();

			// Load project file
			string fn = projFile;
			try
			{
				string projVer = string.Empty;
				Project.ProjErr = string.Empty;

				// Show progress form
				string sStatus = "Loading " + common.GetFileName(fn);
				AGPVars.STATUS.ShowStatus2(lhWnd, sStatus);
				AGPVars.STATUS.DispStatus("Please wait...");

				// Load project file
				bool bRet = LoadProject(fn);

				// Close progress form
				AGPVars.STATUS.CloseStatus();
				if (!bRet) return;

				// Get project version
				projVer = Project.Version;

				// Dirty flag
				bool bDirty = false;

				// Convert program before load
				string ext = common.GetFileExtension(fn);
				// A file whose extension differs from the product's project extension is converted
				// to a new file, loaded again, and becomes the file name the project is tied to.
				// The project is marked dirty so the converted result gets saved.
				if (ext.ToLowerInvariant() != AGPVars.ProjectExt)
				{
					// Show progress form
					sStatus = "Converting project file to " + AGPVars.ProductDispName;
					AGPVars.STATUS.ShowStatus2(lhWnd, sStatus);
					AGPVars.STATUS.DispStatus("Please wait...");

					// Convert project file
					Converter converter = new Converter();
					string convertedFn = converter.ConvertProject(fn, AGPVars.ProductCode, AGPVars.ProductFullVersion);
					bRet = LoadProject(convertedFn);

					// Close progress form
					AGPVars.STATUS.CloseStatus();
					if (!bRet)
					{
						converter = null;
						Project.ProjErr = "Unable to convert project file from '" + ext + "' to '" + AGPVars.ProjectExt + "'.";
						return;
					}
					else
					{
						// Converted file (aspx-*.ewp)
						fn = convertedFn;
						projVer = Project.Version;
						bDirty = true;
						converter = null;
					}
				}

				// Convert version before load
				int iCompVer = CheckVersion(projVer, AGPVars.ProjectFileVersion);
				// CheckVersion returns -2 only when the file's major version is lower, and that
				// case is converted. A newer major version (2) is rejected, and minor differences
				// (-1, 0, 1) load as they are.
				if (iCompVer < -1)
				{
					// Show progress form
					sStatus = "Converting project file to new version (" + AGPVars.ProductFullMetaVersion + ")";
					AGPVars.STATUS.ShowStatus2(lhWnd, sStatus);
					AGPVars.STATUS.DispStatus("Please wait...");

					// Convert project file
					Converter converter = new Converter();
					string convertedFn = converter.ConvertProject(fn, AGPVars.ProductCode, AGPVars.ProductFullVersion);
					bRet = LoadProject(convertedFn);

					// Close progress form
					AGPVars.STATUS.CloseStatus();
					if (!bRet) // Convert failed, reload original file
					{
						// A failed version conversion reloads the original file, so the project
						// stays usable in its old form.
						LoadProject(fn);
					}
					else // Convert successfully, load converted file (aspx-*.ewp)
					{
						fn = convertedFn;
						bDirty = true;
					}

					converter = null;
				}
				else if (iCompVer == 2)
				{
					Project.ProjErr = "Project file version (" + projVer + ") newer than software (" + AGPVars.ProductFullVersion + "). Please check.";
					return;
				}

				// Assign default for SMTP Server
				if (String.IsNullOrEmpty(Project.SmtpServer)) {
					Project.SmtpServer = "localhost";
					Project.SmtpServerPort = 25;
				}

				// Convert theme 
				string sBrandPrimary = Convert.ToString(GetV("ThemeBrandPrimary"));
				if (!string.IsNullOrEmpty(sBrandPrimary))
				{
					// Only plain 7-character hex colors are rewritten: "#1A2B3C" becomes
					// "darken(#1a2b3c, 6.5%)". A value already in darken() form no longer starts
					// with "#", so repeated loads leave it alone.
					if (sBrandPrimary.StartsWith("#") && sBrandPrimary.Length == 7)
					{
						SetV("ThemeBrandPrimary", "darken(" + sBrandPrimary.ToLowerInvariant() + ", 6.5%)");
					}
				}
				AGPProject.AGProperty prop;
				prop = Project.PropertyItem("ThemeTableHeaderBackColorFrom");
				if (prop != null) Project.Properties.Remove(prop);
				prop = Project.PropertyItem("ThemeTableHeaderBackColorTo");
				if (prop != null) Project.Properties.Remove(prop);
				string s = Convert.ToString(GetV("ThemeFormGroupMarginBottom"));
				if (string.IsNullOrEmpty(s))
				{
					SetV("ThemeFormGroupMarginBottom", "15");
				}

				// These settings are forced on every load, whatever the file contained.
				if (Project.ProgramLanguage != "C#") Project.ProgramLanguage = "C#";
				if (Project.DotNetFrameworkVersion != "dnx451") Project.DotNetFrameworkVersion = "dnx451";
				if (Project.AppRootFolder != Project.Destination) Project.AppRootFolder = Project.Destination;

				// Check if project modified
				AGPVars.IsDirty = bDirty;

				// Check project ID
				CheckProjectID();

				// Update version
				if (Project.Version != AGPVars.ProductFullVersion) Project.Version = AGPVars.ProductFullVersion;

				// Check template file
				if (!File.Exists(Project.Template))
				{
					common.reg_ValueKey = "Template";
					Project.Template = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, common.reg_ValueKey);
				}

				// Handle DB sync
				if (Project.DB != null)
				{
					// A single & on two bools evaluates both sides but gives the same result as
					// &&: sync runs only when the project and the caller both allow it.
					if (Project.AutoSync & Sync)
					{
						// Check database structure changed
						int iVal = CheckDB();
						if (iVal != 0)
						{
							// Keep old definition or update to new definition
							AGPVars.p_bKeep = AGPVars.STATUS.ShowStatus3("Database changed", "Do you want to keep old definition or update to new definition?", "Keep,Update") == 0;
							if (!AGPVars.p_bKeep) {
								SynchronizeDB(true);
							}
						}

						// Display message if load database error
						if (!String.IsNullOrEmpty(Project.ProjErr))
						{
							// If found the same load database error again, ask if user wants to continue loading project
							if (Project.DB.DBID == Project.ProjErrDb)
							{
								// Yes for continue, No for cancel
								if (AGPVars.STATUS.ShowStatus3("Load database failed", Project.ProjErr + "\r\n\r\nDo you want to continue loading project?", "Yes,No") == 1)
								{
									// Choosing No (index 1) deletes the loaded project and stops
									// loading.
									DeleteProj();
									Project.ProjErrDb = Project.ProjErr; // Load database error
									return;
								}
							}
							// ProjErr is cleared here so the default extension check below, which
							// needs an empty ProjErr, still runs after a database error the user
							// chose to continue past.
							Project.ProjErrDb = string.Empty;
							Project.ProjErr = string.Empty; // Avoid next continue Load() stop
						}
					}
					SyncMenu(); // Sync menus
				}
				else
				{
					Project.ProjErr = "No Database Information in Project File.";
				}

				// Handle Extensions
				if (string.IsNullOrEmpty(Project.ProjErr))
				{
					// Default extensions
					if (Project.ExtensionCount == 0)
					{
						LoadDefaultExtensions();
					}
				}

				// Compatibility
				SetDBDataTypeCompat();

				// Load code base file (into the loaded project, which replaced the one there before)
				string sCodeBaseFile = common.LoadRegDefault("CodeBase");
				if (File.Exists(sCodeBaseFile))
					Project.CodeBase.Load(sCodeBaseFile);

				AGPVars.ProjectFileName = fn;
			}
			catch (System.Exception e)
			{
				Project.ProjErr = e.Message;
			}
		}

		/// <summary>
		/// Clears the data-type compatibility flag on the main and all link databases. Each flag is
		/// then set again from loaded tables that sit on a Microsoft SQL Server database. Once a
		/// flag is true, later tables on that database are not checked again.
		/// </summary>
		private void SetDBDataTypeCompat()
		{
			// Check the DB connection string options
			bool bMSSQL = true;
			bool bMSSQLCompat = false;
			Project.DB.DBDataTypeCompat = false;
			foreach (AGPLinkDatabase LDB in Project.LinkDBs)
			{
				LDB.DBDataTypeCompat = false;
			}

			// For other tables
			foreach (AGPTable TBL in Project.DB._Tables)
			{
				if (TBL.TblLoaded)
				{
					if (TBL.TblType == "TABLE" || TBL.TblType == "VIEW" || TBL.TblType == "CUSTOMVIEW")
					{
						bMSSQL = Project.DB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER");
						bMSSQLCompat = Project.DB.DBDataTypeCompat;
						if (bMSSQL && !bMSSQLCompat)
							Project.DB.DBDataTypeCompat = GetDataTypeCompat(TBL);
					}
					else if (TBL.TblType == "LINKTABLE")
					{
						string cid = TBL.LinkDBID;
						if (Project.LINKDBS.DBExist(cid))
						{
							AGPLinkDatabase LDB = Project.LINKDBS.Item(cid);
							bMSSQL = LDB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER");
							bMSSQLCompat = LDB.DBDataTypeCompat;
							if (bMSSQL && !bMSSQLCompat)
								LDB.DBDataTypeCompat = GetDataTypeCompat(TBL);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any field has type 141, adDBTime2 or adDBTimeStampOffset. A
		/// table with no fields returns false.
		/// </summary>
		private bool GetDataTypeCompat(AGPTable Tbl)
		{
			foreach (AGPField FLD in Tbl._Fields)
			{
				if (FLD.FldType == 141 || FLD.FldType == (int)AGPVars.DataTypeEnum.adDBTime2 || FLD.FldType == (int)AGPVars.DataTypeEnum.adDBTimeStampOffset)
					return true;
			}
			return false;
		}

		private bool LoadProject(string sProjFile)
		{
			// Load project from specified file name (UTF-8 format)
			XmlSerializer serializerProj = new XmlSerializer(typeof(AGPProject));

			// Clear all properties
			AGPVars.Properties_Loaded = null;
			// The list is rebuilt before each deserialization because LoadUnknownAttribute fills
			// it and UpdateProjectSettings replays it, so attributes from an earlier file never
			// carry over.
			AGPVars.Properties_Loaded = new List<AGPProject.AGProperty>();

			serializerProj.UnknownAttribute += new XmlAttributeEventHandler(LoadUnknownAttribute);
			XmlTextReader reader = new XmlTextReader(sProjFile);
			reader.XmlResolver = null;
			try
			{
				AGPVars.LoadExtensionException = false;
				// The deserialized project replaces AGPVars.PROJ. Only InvalidOperationException,
				// the type XmlSerializer wraps read errors in, is turned into a false return;
				// other exceptions reach the caller.
				AGPVars.PROJ = (AGPProject)serializerProj.Deserialize(reader);
				UpdateProjectSettings();
				SetTableKey();
				AGPVars.PROJ.DB.SetTableItem(1);
			}
			catch (InvalidOperationException e)
			{
				Project.ProjErr = " Message: " + e.Message + ", Inner exception: " + e.InnerException + ", Source: " + e.Source + ", Stack trace: " + e.StackTrace;
				return false;
			}
			finally
			{
				reader.Close();
			}
			return true;
		}
		
		// Handle Extension attributes loaded in Project first, then in Schema XML files
		private void LoadUnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			// The serializer calls this for each attribute with no matching member. Project-level
			// ones are stored for later replay. Attributes on extension objects go straight into
			// that object's property bag, and each such case sets LoadExtensionException.
			if (e.ObjectBeingDeserialized is AGPProject)
			{
				SetProperty_Loaded(e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtProj) // Project extension
			{
				AGPVars.LoadExtensionException = true;
				AGPExtProj prj = (AGPExtProj)e.ObjectBeingDeserialized;
				prj.ExtProperties.SetProperty(ref prj.Properties, e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtDb) // Database extension
			{
				AGPVars.LoadExtensionException = true;
				AGPExtDb db = (AGPExtDb)e.ObjectBeingDeserialized;
				db.ExtProperties.SetProperty(ref db.Properties, e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtTable) // Table extension
			{
				AGPVars.LoadExtensionException = true;
				AGPExtTable tbl = (AGPExtTable)e.ObjectBeingDeserialized;
				tbl.ExtProperties.SetProperty(ref tbl.Properties, e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtField) // Field extension
			{
				AGPVars.LoadExtensionException = true;
				AGPExtField fld = (AGPExtField)e.ObjectBeingDeserialized;
				fld.ExtProperties.SetProperty(ref fld.Properties, e.Attr.Name, e.Attr.Value);
			}
		}

		private void CheckProjectID()
		{
			// A project without an id gets a new GUID, which changes the project, although the
			// dirty flag has already been set.
			if (string.IsNullOrEmpty(Project.ProjID)) // Update new project id 
				Project.ProjID = AGPVars.STATUS.GetGUID();
		}

		private string ConvertASPNETCode(string Name, string CodeBaseScript, string VBCode, string Language)
		{
			if (String.IsNullOrEmpty(VBCode)) return String.Empty;
			string s1 = string.Empty;
			string s3 = string.Empty;
			if (Language == "VB") // Visual Basic
			{
				s1 = "'*** ";
				s3 = "End ";
			}
			else
			{
				s1 = "//*** ";
				s3 = "}"; // Trim last line
			}

			// Add comments for unconvert lines
			string s0 = VBCode.Replace("\r\n", "\r");
			s0 = s0.Replace("\n", "\r");
			s0 = s1 + "TO DO ***\r\n" + s1 + "- Convert the codes below to .NET Codes\r\n" + s1 + "\r\n" + s1 + s0.Replace("\r", "\r\n" + s1);

			// Append codebase if any
			if (!String.IsNullOrEmpty(CodeBaseScript))
			{
				if (Name == "Global Code") {
					s0 = CodeBaseScript + "\r\n" + s0;
				} else {
					int pos = CodeBaseScript.LastIndexOf(s3);
					if (pos != -1)
						s0 = CodeBaseScript.Substring(0, pos) + "\r\n" + s0 + "\r\n" + CodeBaseScript.Substring(pos);
					else
						s0 = CodeBaseScript + "\r\n" + s0;
				}
			}
			return s0;
		}

		/// <summary>
		/// Compares dotted versions by major part, then by minor part. It returns 2 or -2 when the
		/// first major part is higher or lower, and 1, -1 or 0 for the minor part. For example,
		/// "9.1" against "10.0" gives -2, and "10.2" against "10.1" gives 1. Equal majors where
		/// either string has no dot make the minor lookup throw, and non-numeric parts throw too;
		/// the catch turns both into 0.
		/// </summary>
		private int CheckVersion(string s1, string s2)
		{
			try
			{
				string[] a1 = s1.Split('.');
				string[] a2 = s2.Split('.');
				int l = a1.Length;
				if (l > a2.Length) l = a2.Length;
				if (!(l > -1))
				{
					return 0;
				}
				else if (Convert.ToInt32(a1[0]) > Convert.ToInt32(a2[0]))
				{
					return 2;
				}
				else if (Convert.ToInt32(a1[0]) == Convert.ToInt32(a2[0]))
				{
					if (l > 0)
						return (Convert.ToInt32(a1[1]) > Convert.ToInt32(a2[1])) ? 1 : ((Convert.ToInt32(a1[1]) < Convert.ToInt32(a2[1])) ? -1 : 0);
					else
						return 0; // First sub version equals 
				}
				else
				{
					return -2;
				}
			}
			catch (System.Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Applies registry values under Settings\Project to any Project property with the same
		/// name. bool, int and long values are converted, and values that fail to convert are
		/// skipped. The fixed defaults below are set afterwards and override registry values with
		/// the same names; XMLEncoding is filled only when empty.
		/// </summary>
		public void LoadDefault()
		{
			common.GetInfo();
			RegistryKey rkBase = Registry.CurrentUser;
			string s;
			RegistryKey rkSub;

			// Read from Registry
			s = common.reg_Section_Settings + "\\Project";
			rkSub = rkBase.OpenSubKey(s);
			if (rkSub != null)
			{
				string[] appkeylist;
				appkeylist = rkSub.GetValueNames();
				foreach (string appkey in appkeylist)
				{
					object appobj = rkSub.GetValue(appkey);
					RegistryValueKind appkind = rkSub.GetValueKind(appkey);
					PropertyInfo appinfo = Project.GetType().GetProperty(appkey);
					if ((appinfo != null))
					{
						try
						{
							if (appinfo.PropertyType == typeof(bool))
								appinfo.SetValue(Project, Convert.ToBoolean(appobj), null);
							else if (appinfo.PropertyType == typeof(int))
								appinfo.SetValue(Project, Convert.ToInt32(appobj), null);
							else if (appinfo.PropertyType == typeof(long))
								appinfo.SetValue(Project, Convert.ToInt64(appobj), null);
							else
								appinfo.SetValue(Project, appobj, null);
						}
						catch (System.Exception)
						{
						}
					}
				}
				rkSub.Close();
			}

			// Load settings from RCD_Default
			AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
			sUserfile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "UserCode");

			// Default project properties
			Project.SecType = "None";
			Project.SecLoginID = string.Empty;
			Project.SecPasswd = string.Empty;
			Project.SecTbl = string.Empty;
			Project.SecLoginIDFld = string.Empty;
			Project.SecPasswdFld = string.Empty;
			Project.AutoSync = true;
			Project.AutoBrowse = false;
			Project.SessTimeOut = 0;
			if (string.IsNullOrEmpty(Project.XMLEncoding))
				Project.XMLEncoding = AGPVars.CharSet;
			Project.OtherGen = true;
			Project.WebConfigGen = true;
			Project.WebConfigOverwrite = true;
			Project.LinkOnLeft = false;
			Project.PagerStyle = 2;
			Project.MultiDelete = false;
		}

		#endregion
		#region Copy registry

		/// <summary>
		/// Copies the advanced filter, settings and extension sections from the local machine hive
		/// into the current user hive.
		/// </summary>
		private void CopyFromLocalMachine()
		{
			// Copy advanced filter
			string s = common.reg_Section_AdvancedFilters;
			CopySectionFromLocalMachine(s);

			// Copy settings
			s = common.reg_Section_Settings;
			CopySectionFromLocalMachine(s);

			// Copy extensions
			s = common.reg_Section_Extensions;
			CopySectionFromLocalMachine(s);
		}

		/// <summary>
		/// Copies one key's values, with their value kinds, into the same path under the current
		/// user, then recurses into each subkey. When the path is missing it retries under
		/// WOW6432Node, where 32-bit registry views live. A missing source copies nothing, and any
		/// registry error stops that branch without reporting.
		/// </summary>
		private void CopySectionFromLocalMachine(string sSectionKey)
		{
			try
			{
				RegistryKey rkBase = Registry.LocalMachine; // LocalMachine, CurrentUser
				RegistryKey rkRoot = Registry.CurrentUser; // LocalMachine, CurrentUser
				RegistryKey rkSub;

				// Get source
				rkSub = rkBase.OpenSubKey(sSectionKey);
				if (rkSub == null) rkSub = rkBase.OpenSubKey(sSectionKey.Replace("Software\\","Software\\WOW6432Node\\"));
				if (rkSub == null) return;

				// Copy current
				RegistryKey rkTarget;
				rkTarget = rkRoot.CreateSubKey(sSectionKey);
				string[] appkeylist = rkSub.GetValueNames();
				foreach (string appkey in appkeylist)
				{
					object appobj = rkSub.GetValue(appkey);
					RegistryValueKind appkind = rkSub.GetValueKind(appkey);
					rkTarget.SetValue(appkey, appobj, appkind);
				}
				rkTarget.Close();

				// Copy sub tree
				string[] subkeylist = rkSub.GetSubKeyNames();
				foreach (string subkey in subkeylist)
				{
					CopySectionFromLocalMachine(sSectionKey + "\\" + subkey);
				}
				rkSub.Close();
			}
			catch (System.Exception)
			{
			}
		}
		#endregion
	}
}
