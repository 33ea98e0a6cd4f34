using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace DORLERO
{
	public partial class AGP
	{
		void ValidateProject() {
			string sAreas = (GetV("Areas") ?? string.Empty).ToString();
			string sAreaName = (GetV("AreaName") ?? string.Empty).ToString();
			if (string.IsNullOrEmpty(sAreas) && !string.IsNullOrEmpty(sAreaName)) // multiple areas support
				SetV("Areas", "Areas"); // set default folder name

			if (string.IsNullOrEmpty(Project.ReportsEncryptKey)) // generate random key once
				Project.ReportsEncryptKey = GetRandomKey();

			foreach (var table in Project.DB._Tables) {
				LoadTableVariables(table);

				// validate user id field
				if (!string.IsNullOrEmpty(table.TblUserIDFld) && !table.FieldExist(table.TblUserIDFld))
					table.TblUserIDFld = string.Empty;

				// reset flags for system generation
				table.TblSysGenUnits = string.Empty;
				table.TblSysGenOption = string.Empty;
				table.TblUserGenOption = string.Empty;
			}

			// validate security tables
			if (Project.SecType == "Both" || Project.SecType == "Use Table") {
				var t = Project.DB.TableItem(Project.SecTbl);
				if (!(t != null && t.FieldExist(Project.SecLoginIDFld) && t.FieldExist(Project.SecPasswdFld))) {
					t = null;
					if (Project.SecType == "Both")
						Project.SecType = "Hard Code";
					else if (Project.SecType == "Use Table")
						Project.SecType = "None";
					Project.SecTbl = string.Empty;
					Project.SecLoginIDFld = string.Empty;
					Project.SecPasswdFld = string.Empty;
				}
				if (!string.IsNullOrEmpty(Project.DB.SecuUserIDFld)) {
					if (t == null || !t.FieldExist(Project.DB.SecuUserIDFld))
						Project.DB.SecuUserIDFld = string.Empty;
				}
				if (!string.IsNullOrEmpty(Project.DB.SecuParentUserIDFld)) {
					if (t == null || !t.FieldExist(Project.DB.SecuParentUserIDFld))
						Project.DB.SecuParentUserIDFld = string.Empty;
				}
				if (!string.IsNullOrEmpty(Project.DB.SecUserLevelFld)) {
					if (t == null || !t.FieldExist(Project.DB.SecUserLevelFld))
						Project.DB.SecUserLevelFld = string.Empty;
				}
				if (!string.IsNullOrEmpty(Project.SecEmailFld)) {
					if (t == null || !t.FieldExist(Project.SecEmailFld))
						Project.SecEmailFld = string.Empty;
				}
				if (!string.IsNullOrEmpty(Project.SecRegisterActivateFld)) {
					if (t == null || !t.FieldExist(Project.SecRegisterActivateFld))
						Project.SecRegisterActivateFld = string.Empty;
				}
				if (Project.DB.UseDynamicUserLevel) {
					var t1 = Project.DB.TableItem(Project.DB.UserLevelTbl);
					var t2 = Project.DB.TableItem(Project.DB.UserLevelPrivTbl);
					if (!(t1 != null && t1.FieldExist(Project.DB.UserLevelIdFld) && t1.FieldExist(Project.DB.UserLevelNameFld) && 
						t2 != null && t2.FieldExist(Project.DB.UserLevelPrivTblNameFld) && t2.FieldExist(Project.DB.UserLevelPrivUserLevelFld) &&
						t2.FieldExist(Project.DB.UserLevelPrivPrivFld))) {
							Project.DB.UseDynamicUserLevel = false;
							Project.DB.UserLevelTbl = string.Empty;
							Project.DB.UserLevelIdFld = string.Empty;
							Project.DB.UserLevelNameFld = string.Empty;
							Project.DB.UserLevelPrivTbl = string.Empty;
							Project.DB.UserLevelPrivTblNameFld = string.Empty;
							Project.DB.UserLevelPrivUserLevelFld = string.Empty;
							Project.DB.UserLevelPrivPrivFld = string.Empty;
					}
				}
				if (t != null && !t.TblGen)
					t.TblSysGenUnits = AddSysGenUnits(t.TblSysGenUnits, "rptinfo");
			} // end security table

			// validate master/detail
			var aMasterDetailsToDel = new List<Tuple<string, string>>();
			foreach (var masterdetail in Project.MasterDetails) {
				var tblmaster = Project.DB.TableItem(masterdetail.MasterTable);
				var tbldetail = Project.DB.TableItem(masterdetail.DetailTable);
				bool masterValid = (tblmaster != null);
				bool detailValid = (tbldetail != null);
				if (masterValid && detailValid) {
					foreach (var relation in masterdetail.Relations) {
						if (!tblmaster.FieldExist(relation.MasterField)) masterValid = false;
						if (!tbldetail.FieldExist(relation.DetailField)) detailValid = false;
					}
				}

				// delete any master/detail if not valid
				if (masterValid && detailValid) {}
				else {
					aMasterDetailsToDel.Add(Tuple.Create(masterdetail.MasterTable, masterdetail.DetailTable)); // add to remove
				}
			}
			foreach (var md in aMasterDetailsToDel)
				Project.DeleteMasterDetail(md.Item1, md.Item2);

			// validate menus
			var aMenuIdsToDel = new List<int>();
			foreach (var menu in Project._Menus) {
				if (!menu.MenuCustomUrl) {
					if (menu.MenuType == "Table" && !Project.DB.TableExist(menu.MenuUrl)) {
						aMenuIdsToDel.Add(menu.MenuId);
					}
					else if (menu.MenuType == "Chart") {
						if (menu.MenuUrl.Contains("|")) {
							var TableName = menu.MenuUrl.Split('|')[0];
							var ChartName = menu.MenuUrl.Split('|')[1];
							if (!Project.DB.TableExist(TableName))
								aMenuIdsToDel.Add(menu.MenuId);
							else if (!Project.DB.TableItem(TableName).ChartExist(ChartName))
								aMenuIdsToDel.Add(menu.MenuId);
						}
					}
				}
			}
			foreach (int i in aMenuIdsToDel)
				Project.DeleteMenu(i);

			// validate tables / fields
			var sTableVars = new List<string>();
			foreach (var table in Project.DB._Tables) {
				if (table.TblGen) {
					if (sTableVars.Contains(table.TblVar.ToLowerInvariant())) {
						Project.ProjErr = "Table variable '" + table.TblVar + "' for table '" + table.TblName + "' already exists. Generation aborted. Table name is case-insensitive, please rename the table name.";
						return;
					}
					sTableVars.Add(table.TblVar.ToLowerInvariant());
					var sFieldVars = new List<string>();
					foreach (var fld in table._Fields) {
						if (sFieldVars.Contains(fld.FldVar.ToLowerInvariant())) {
							Project.ProjErr = "Field variable '" + fld.FldVar + "' for table '" + table.TblName + "' / field '" + fld.FldName + "' already exists. Generated aborted. Field name is case-insensitive, please rename the field name.";
							return;
						}
						sFieldVars.Add(fld.FldVar.ToLowerInvariant());
						if (string.IsNullOrEmpty(fld.FldTypeName))
							fld.FldTypeName = common.GetFldTypeName(fld.FldType, 0);
						if (!string.IsNullOrEmpty(fld.FldTagLnkTbl)) { // lookup table enabled
							var tbl = Project.DB.TableItem(fld.FldTagLnkTbl);
							if (!(tbl != null && tbl.FieldExist(fld.FldTagLnkFld) && tbl.FieldExist(fld.FldTagLnkDisplay) && 
								(string.IsNullOrEmpty(fld.FldTagLnkDisp2) || tbl.FieldExist(fld.FldTagLnkDisp2)) &&
								(string.IsNullOrEmpty(fld.FldTagLnkDisp3) || tbl.FieldExist(fld.FldTagLnkDisp3)) &&
								(string.IsNullOrEmpty(fld.FldTagLnkDisp4) || tbl.FieldExist(fld.FldTagLnkDisp4)))) {
									tbl = null;
									fld.FldHtmlTag = "TEXT";
									fld.FldTagLnkTbl = string.Empty;
									fld.FldTagLnkFld = string.Empty;
									fld.FldTagLnkDisplay = string.Empty;
									fld.FldTagLnkDisp2 = string.Empty;
									fld.FldTagLnkDisp3 = string.Empty;
									fld.FldTagLnkDisp4 = string.Empty;
							}
							if (fld.FldSelectMultiple) {
								if (AGPVars.GetFieldType(fld.FldType)!= ControlType.Str)
									fld.FldSelectMultiple = false;
							}
							if (!string.IsNullOrEmpty(fld.FldTagLnkOrderBy)) {
								if (tbl == null || !tbl.FieldExist(fld.FldTagLnkOrderBy))
									fld.FldTagLnkOrderBy = string.Empty;
							}
							for (int jj = 0; jj <= 3; jj++) {
								string sParentSelect = "FldParentSelect";
								string sSelectFilterFld = "FldSelectFilterFld";
								string sParentSelectTbl = "FldParentSelectTbl";
								if (jj > 0) {
									sParentSelect = sParentSelect + Convert.ToString(jj);
									sSelectFilterFld = sSelectFilterFld + Convert.ToString(jj);
									sParentSelectTbl = sParentSelectTbl + Convert.ToString(jj);
								}
								string sFldParentSelect = Convert.ToString(fld.GetV(sParentSelect));
								string sFldSelectFilterFld = Convert.ToString(fld.GetV(sSelectFilterFld));
								string sFldParentSelectTbl = Convert.ToString(fld.GetV(sParentSelectTbl));
								AGPTable tblParent = string.IsNullOrEmpty(sFldParentSelectTbl) ? table : Project.DB.TableItem(sFldParentSelectTbl);
								if (!(tblParent != null && tblParent.FieldExist(sFldParentSelect) &&
									tbl != null && tbl.FieldExist(sFldSelectFilterFld))) {
										fld.SetV(sParentSelect, string.Empty);
										fld.SetV(sSelectFilterFld, string.Empty);
								}
							}
						} // end lookup table

						// validate href fld
						if (!string.IsNullOrEmpty(fld.FldHrefFld)	&& !table.FieldExist(fld.FldHrefFld)) {
							fld.FldHrefFld = string.Empty;
						}

						// validate file field for report
						if (table.TblType == "REPORT" && fld.FldHtmlTag == "FILE" && 
							(fld.FldType == (int)AGPVars.DataTypeEnum.adBinary || fld.FldType == (int)AGPVars.DataTypeEnum.adVarBinary || fld.FldType == (int)AGPVars.DataTypeEnum.adLongVarBinary)) {
								var tblRptSrc = Project.DB.TableItem(table.TblRptSrc); 
								if (tblRptSrc != null && !tblRptSrc.TblGen)
									tblRptSrc.TblSysGenUnits = AddSysGenUnits(tblRptSrc.TblSysGenUnits, "info");
						}

						// validate search option
						if (fld.FldSrchOpr == "BETWEEN" || fld.FldSrchOpr2 == "BETWEEN") {
							if (fld.FldSrchOpr != "BETWEEN")
								fld.FldSrchOpr = "BETWEEN";
							if (!string.IsNullOrEmpty(fld.FldSrchOpr2))
								fld.FldSrchOpr2 = string.Empty;
						}
					} // end fields
				} // end generation
			} // end tables

			// validate AuditTrailTable
			bool bAuditTrailToDB = false;
			bool.TryParse(Convert.ToString(GetV("AuditTrailToDB")), out bAuditTrailToDB);
			if (bAuditTrailToDB) {
				string s = Convert.ToString(GetV("AuditTrailTable"));
				var t = Project.DB.TableItem(s);
				if (t != null && !t.TblGen)
					t.TblSysGenUnits = AddSysGenUnits(t.TblSysGenUnits, "info");
			}

			// validate dashboard
			foreach (var table in Project.DB._Tables) {
				if (table.TblReportType == "dashboard") {
					if (table.ChartCount > 0) // delete all charts first
						table._Charts.Clear();
					if (table.TblGen) { // generation is ON
						bool bDashboard = true; // assume generation is ON by default
						var sTblGenList = table.TblGenList;
						if (!string.IsNullOrEmpty(sTblGenList)) {
							sTblGenList = sTblGenList.Trim();
							var aArray = sTblGenList.Split(',');
							foreach (var sElement in aArray) {
								var aElement = sElement.Split('=');
								try {
									if (aElement.Length >= 2 && aElement[0] == "dashboard") {
										var v = Convert.ToInt32(aElement[1]);
										bDashboard = ((v & 1) == 1);
										break;
									}
								} catch {
								}
							}
						}
						if (bDashboard) {
							foreach (var item in table._DashboardItems) {
								var srctable = Project.DB.TableItem(item.SourceTable);
								if (item.Type?.ToLowerInvariant() == "table") {
									if (srctable != null) { // source table exists
										if (!srctable.TblGen)
											srctable.TblGen = true; // turn generation ON
										srctable.TblGenList = ""; // reset flags for system generation
									}
								}
								else if (item.Type?.ToLowerInvariant() == "chart") {
									if (srctable != null) { // source table exists
										var chart = srctable.ChartItem(item.SourceChart);
										var sUnit = (srctable.TblReportType + "info").ToLowerInvariant(); // the system code to include
										if (!srctable.TblGen && chart != null) // if generation is OFF and chart exists
											srctable.TblSysGenUnits = AddSysGenUnits(srctable.TblSysGenUnits, sUnit); // system code
										
										// turn table flag for chart generation ON
										// must be after adding system code
										sTblGenList = srctable.TblGenList;
										if (!string.IsNullOrEmpty(sTblGenList)) {
											sTblGenList = sTblGenList.Trim();
											var aArray = sTblGenList.Split(',');
											foreach (var sElement in aArray) {
												var aElement = sElement.Split('=');
												try {
													if (aElement.Length >= 2 && aElement[0] == sUnit) {
														var v = Convert.ToInt32(aElement[1]);
														v |= 1; // done
														srctable.TblGenList = sTblGenList.Replace(sElement, sUnit + "=" + Convert.ToString(v));
														break;
													}
												} catch {
												}
											}
										}

										// reset chart flag for generation
										if (chart != null)
											chart.ChartGenList = "";
									}
								}
							}
						}
					}
				}
			}
		}

		//---------------------------
		// Check Cache
		//---------------------------

		// check cache
		int CheckCache(string sGroup, string sKey, string sFile) {
			if (File.Exists(sFile)) { // file exists
				var fi = new FileInfo(sFile);
				var dt = fi.LastWriteTime;
				var size = fi.Length;
				return Project.GenCache.CheckCache(sGroup, sKey, dt, size);
			}
			return -1; // file not exists
		}

		// write cache
		void WriteCache(string sGroup, string sKey, string sFile) {
			if (File.Exists(sFile)) { // file exists
				var fi = new FileInfo(sFile);
				Project.GenCache.AddCache(sGroup, sKey, fi.LastWriteTime, fi.Length);
			} else if (Directory.Exists(sFile)) { // folder exists
				var di = new DirectoryInfo(sFile);
				Project.GenCache.AddCache(sGroup, sKey, di.LastWriteTime, 0);
			}
		}

		// get temp file name
		string GetTmpFileName(AGPControl Ctrl) {
			string sTagName = Ctrl.CtrlID;
			sTagName = sTagName.Replace(".", "_");
			var sPrefix = "cs";
			var sExt = Ctrl.CtrlType.ToLowerInvariant();
			string sPath = Project.GenCache.CacheFolder + "\\" + sPrefix + "_" + sTagName + Ctrl.CtrlTagExt + "_" + sExt + "." +
				Project.GenCacheExt;
			return sPath;
		}

		// merge extensions into project
		bool MergeExtension(string sFolder, string sExtensionName) {
			if (!Project.ExtensionExist(sExtensionName)) { // check extension
				AGPVars.p_projerrcode = 1; // invalid project
				return false;
			}

			var sFile = common.ProperFolderName(sFolder) + "control.xml";
			if (!File.Exists(sFile)) {
				AGPVars.p_projerrcode = 1; // invalid project
				return false;
			}

			// load template control (without code file data)
			if (!Project.LoadControls(sFile, ref Project.ExtControls, ref Project.ExtControlFileMetaData, true))
				return false;

			// check project version
			int nVerCheck = CheckVersion(AGPVars.ProductVersion, Project.ExtControlFileMetaData["version"]);

			// project version is not same as product version
			if (nVerCheck < -1 || nVerCheck > +1) {
				AGPVars.p_projerrcode = 3; // invalid version
				AGPVars.p_projver_ext = Project.ExtControlFileMetaData["version"];
				return false;
			}

			// replace "*" by scripting language
			var sExt = "cs";
			foreach (var control in Project.ExtControls) {
				control.CtrlOExt = control.CtrlOExt.Replace("*", sExt);
				control.CtrlIFiles = control.CtrlIFiles.Replace("*", sExt);
				control.CtrlTagExt = control.CtrlTagExt.Replace("*", sExt);
				foreach (var session in control.SessionList) 
					session.SessIFile = session.SessIFile.Replace("*", sExt);
			}

			// loop through all controls
			for (int i = 0; i < Project.ExtControls.Count; i++) {
				var nCtrl = Project.ExtControls.ElementAt(i);
				nCtrl.CtrlExt = sExtensionName;
				if (nCtrl.CtrlAction == "add") {
					Project.AddControl(nCtrl);
				} else if (nCtrl.CtrlAction == "change") {
					for (int j = 0; j < Project.Controls.Count; j++) {
						var oCtrl = Project.Controls.ElementAt(j);
						if (oCtrl.CtrlID == nCtrl.CtrlID && oCtrl.CtrlType == nCtrl.CtrlType && oCtrl.CtrlTagExt == nCtrl.CtrlTagExt) {
							MergeSessions(ref oCtrl, ref nCtrl); // merge sessions
							break;
						}
					}
				} else if (nCtrl.CtrlAction == "delete") {
					Project.DeleteControl(nCtrl);
				}
			}
			return true;
		}

		// check extension cache
		bool CheckExtensionCache(string sExtensionName) {
			if (!Project.ExtensionExist(sExtensionName)) // check extension
				return true;

			int i = 0;
			string sFolder = common.ProperFolderName(common.GetCurrentTemplateFolder(sExtensionName)); // folder for this extension
			string sFile = sFolder + "control.xml";
			string sKey = string.Empty;
			string sPath = string.Empty;
			if (File.Exists(sFile)) {
				if (Project.LoadControls(sFile, ref Project.ExtControls, 
					ref Project.ExtControlFileMetaData, true)) { // do not parse code file, only need to get list of include files only
					i = CheckCache("extensionfiles", sExtensionName + "\\control.xml", sFile); // check cache on control.xml
					if (i != 0) return false; // file changed
					// loop through all controls
					for (int j = 0; j < Project.ExtControls.Count; j++) {
						var Ctrl = Project.ExtControls.ElementAt(j);
						if (Ctrl.CtrlType.ToLowerInvariant() != "copy") {
							sKey = Ctrl.CtrlIFiles; // Input Files
							if (!string.IsNullOrEmpty(sKey)) {
								if (!string.IsNullOrEmpty(Ctrl.CtrlIFolder))
									sKey = common.ProperFolderName(Ctrl.CtrlIFolder) + sKey;
								sPath = sFolder + sKey;
								if (File.Exists(sPath)) {
									i = CheckCache("extensionfiles", sExtensionName + "\\" + sKey, sPath);
									if (i != 0) return false; // file changed
								}
							}
							for (int k = 0; k < Ctrl.SessionList.Count; k++) {
								var Session = Ctrl.SessionList.ElementAt(k);
								sKey = Session.SessIFile;
								if (!string.IsNullOrEmpty(sKey)) {
									sPath = sFolder + sKey;
									if (File.Exists(sPath)) {
										i = CheckCache("extensionfiles", sExtensionName + "\\" + sKey, sPath);
										if (i != 0) return false; // file changed
									}
								}
							} // end sessions
						} // end copy control
					} // end all controls
				} // end load control
			} // end check control.xml
			return true;
		}

		// write extension cache
		void WriteExtensionCache(string sExtensionName) {
			if (!Project.ExtensionExist(sExtensionName)) return;
			string sFolder = common.ProperFolderName(common.GetCurrentTemplateFolder(sExtensionName)); // folder for this extension
			string sFile = sFolder + "control.xml";
			if (!File.Exists(sFile)) return;
			string sKey = string.Empty;
			string sPath = string.Empty;
			if (Project.LoadControls(sFile, ref Project.ExtControls,
				ref Project.ExtControlFileMetaData, true)) { // do not parse code file, only need to get list of include files only
				WriteCache("extensionfiles", sExtensionName + "\\control.xml", sFile); // write cache on control.xml
				// loop through all controls
				for (int j = 0; j < Project.ExtControls.Count; j++) {
					var Ctrl = Project.ExtControls.ElementAt(j);
					if (Ctrl.CtrlType.ToLowerInvariant() != "copy") {
						sKey = Ctrl.CtrlIFiles; // Input Files
						if (!string.IsNullOrEmpty(sKey)) {
							if (!string.IsNullOrEmpty(Ctrl.CtrlIFolder))
								sKey = Ctrl.CtrlIFolder + "\\" + sKey;
							sPath = sFolder + sKey;
							if (File.Exists(sPath))
								WriteCache("extensionfiles", sExtensionName + "\\" + sKey, sPath);
						}
						for (int k = 0; k < Ctrl.SessionList.Count; k++) {
							var Session = Ctrl.SessionList.ElementAt(k);
							sKey = Session.SessIFile;
							if (!string.IsNullOrEmpty(sKey)) {
								sPath = sFolder + sKey;
								if (File.Exists(sPath))
									WriteCache("extensionfiles", sExtensionName + "\\" + sKey, sPath);
							}
						} // end sessions
					} // end copy control
				} // end all controls
			} // end load control
		}

		// merge session from extension to project
		void MergeSessions(ref AGPControl oCtrl, ref AGPControl nCtrl) {
			for (int i = 0; i < nCtrl.SessionCount; i++) {
				var nSession = nCtrl.SessionList.ElementAt(i);
				nSession.SessExt = nCtrl.CtrlExt;
				if (nSession.SessAction == "add") {
					oCtrl.AddSession(nSession, nSession.SessLocation, nSession.SessLocType);
				} else if (nSession.SessAction == "change") {
					for (int j = 0; j < oCtrl.SessionCount; j++) {
						var oSession = oCtrl.SessionList.ElementAt(j);
						if (oSession.SessValue == nSession.SessValue) {
							oCtrl.ChangeSession(nSession.SessValue, nSession);
							break;
						}
					}
				} else if (nSession.SessAction == "delete") {
					oCtrl.DeleteSession(nSession.SessValue);
				}
			} // end for
		}

		//---------------------------
		// Check New Generation
		//---------------------------

		// check control or session script
		int CtrlCreateScript(ref AGPControl Ctrl) {
			Ctrl.CtrlGen = false;
			AGPVars.CurrentFolder = common.GetCurrentTemplateFolder(Ctrl.CtrlExt); // get current template folder
			string sKey = Ctrl.CtrlIFolder; // Input Folder
			if (!string.IsNullOrEmpty(sKey)) {
				string sPath = common.ProperFolderName(AGPVars.CurrentFolder) + sKey.Trim();
				if (!Directory.Exists(sPath)) {
					return 2; // Input folder not exist
				}
			}

			// check control output file
			string sTmpFileName = common.GetFileName(GetTmpFileName(Ctrl)); // temp file name
			var dtCache = Project.GenCache.GetCacheDate(Project.GenCacheExt, sTmpFileName); // cache date
			if (dtCache == DateTime.MinValue) {
				Ctrl.CtrlGen = true; // regenerate (file date has changed)
				return 1; // file date has changed
			}

			// Check temp file
			string sTmpFile = GetTmpFileName(Ctrl);
			if (!File.Exists(sTmpFile)) {
				Ctrl.CtrlGen = true; // regenerate (file date has changed)
				return 1; // file date has changed
			}

			// check control input files
			sKey = Ctrl.CtrlIFiles; // Input Files
			if (!string.IsNullOrEmpty(sKey)) {
				var aIFile = Ctrl.CtrlIFiles.Split(','); //Input Files
				foreach (var sFile in aIFile) {
					var sIFilePath = common.ProperFolderName(AGPVars.CurrentFolder) + sFile.Trim();
					if (File.Exists(sIFilePath)) { // input file found
						int retcode = CheckFileCache(Ctrl.CtrlID, sFile.Trim(), AGPVars.CurrentFolder, dtCache);
						if (retcode != 0) {
							Ctrl.CtrlGen = true; // regenerate
							return retcode;
						}
					} else { // input file not found
						Project.ProjErr = "Missing \"" + sFile + "\" in template folder \"" + AGPVars.CurrentFolder + "\". Generation aborted.";
						return 2;
					}
				}
			} // end if

			// check session input file
			for (int i = 0; i < Ctrl.SessionList.Count; i++) {
				var S = Ctrl.SessionList.ElementAt(i);
				if (S.SessType == "key" && !string.IsNullOrEmpty(S.SessIFile)) { // session is key and has input file
					string sDefaultTemplateFolder = common.GetCurrentTemplateFolder(S.SessExt); // Store extension folder
					sKey = S.SessIFile.Trim(); // Input File
					string sPath = common.ProperFolderName(sDefaultTemplateFolder) + sKey;
					if (!File.Exists(sPath)) { // input file not found
						if (sDefaultTemplateFolder != AGPVars.TemplateFolder)
							sDefaultTemplateFolder = AGPVars.TemplateFolder; // fall back to template folder
						sPath = common.ProperFolderName(sDefaultTemplateFolder) + sKey.Trim();
					}
					if (File.Exists(sPath)) { // input file found
						int retcode = CheckFileCache(Ctrl.CtrlID, sKey, sDefaultTemplateFolder, dtCache);
						if (retcode != 0) {
							Ctrl.CtrlGen = true; // regenerate
							return retcode;
						}
					} else { // input file not found
						Project.ProjErr = "Missing \"" + sKey + "\" in template folder \"" + sDefaultTemplateFolder + "\". Generation aborted.";
						return 2;
					}
				}
			}
			return 0; // check ok
		}

		// cache file list
		void CtrlCreateCache(AGPControl Ctrl) {
			string sKey = Ctrl.CtrlIFiles; // Input Files
			if (!string.IsNullOrEmpty(sKey)) {
				var aIFile = Ctrl.CtrlIFiles.Split(','); //Input Files
				foreach (var sFile in aIFile) {
					sKey = sFile.Trim();
					AddFileCache(sKey);
				} // end foreach
			}

			// check session input file
			for (int i = 0; i < Ctrl.SessionCount; i++) {
				var S = Ctrl.SessionList.ElementAt(i);
				if (S.SessType == "key") { // session is key
					if (!string.IsNullOrEmpty(S.SessIFile)) { // session has input file
						sKey = S.SessIFile.Trim(); // Input File
						AddFileCache(sKey);
					}
				}
			}
		}

		// add file cache
		void AddFileCache(string sFileName) {
			string sKey = sFileName;
			if (FileCacheList.Contains(sKey))
				return;
			FileCacheList.Add(sKey);

			// get all inc file list
			var files = GetFileList(sKey);

			// loop all files
			foreach (var sFile in files) {
				if (File.Exists(sFile)) { // file exists
					Project.FileCache.AddFileCache(sFile, sKey);
					
					// get includes
					var str = common.LoadFile(sFile);
					var incfiles = IncludeFiles(str);
					foreach (var incfile in incfiles) {
						AddFileCache(incfile);
					}
				}
			}
		}

		// get file list (from template + extensions) including the file itself
		List<string> GetFileList(string sFile) {
			var list = new List<string>();
			var sPath = common.ProperFolderName(AGPVars.TemplateFolder) + sFile;
			if (File.Exists(sPath)) {
				list.Add(sPath);
			}
			for (int i = 1; i <= Project.ExtensionCount; i++) { // loop all extensions
				var ext = Project.ExtensionSeq(i);
				var sExtName = ext.Name;
				if (ext.Enabled) { // extension is enabled
					sPath = common.ProperFolderName(common.GetCurrentTemplateFolder(sExtName)) + sFile; // get the file
					if (File.Exists(sPath))
						list.Add(sPath);
				}
			}
			return list;
		}

		// get latest operation flags
		bool CheckSyscodeFileCache(string sFile, string sFolder) {
			string sPath = common.ProperFolderName(sFolder) + sFile;
			if (File.Exists(sPath)) {
				var fi = new FileInfo(sPath);
				return (Project.GenCache.CheckCache("syscode", sFile, fi.LastWriteTime, fi.Length) == 0); // false = changed
			}
			return false;
		}

		// save latest operation flags
		void SaveSyscodeFileCache(string sFile, string sFolder) {
			string sPath = common.ProperFolderName(sFolder) + sFile;
			if (File.Exists(sPath)) {
				var fi = new FileInfo(sPath);
				Project.GenCache.AddCache("syscode", sFile, fi.LastWriteTime, fi.Length);
			}
		}

		// check including files
		int CheckFileCache(string sCtrlID, string sFile, string sFolder, DateTime Dt) {
			if (FileCacheList.Find(s => s == sCtrlID + "|" + sFile) != null) // already checked
				return 0; // no changes

			// check current folder
			var sPath = common.ProperFolderName(sFolder) + sFile;

			// if main file not found, check in template folder again
			if (!File.Exists(sPath)) {
				if (sFolder != AGPVars.TemplateFolder)
					sPath = common.ProperFolderName(AGPVars.TemplateFolder) + sFile;
			}

			// check current folder
			if (File.Exists(sPath)) {
				var fi = new FileInfo(sPath);
				if (DateTime.Compare(fi.LastWriteTime, Dt) > 0)
					return 1; // inc file changed
				var str = common.LoadFile(sPath);
				var incfiles = IncludeFiles(str);
				FileCacheList.Add(sCtrlID + "|" + sFile); // checked, so an include of it does not check it again
				foreach (string sIncludeFile in incfiles) {
					if (sIncludeFile != sFile && FileCacheList.Find(s => s == sCtrlID + "|" + sIncludeFile) == null) { // not in cache
						int retcode = CheckFileCache(sCtrlID, sIncludeFile, sFolder, Dt);
						FileCacheList.Add(sCtrlID + "|" + sIncludeFile);
						if (retcode != 0)  // inc file changed
							return retcode;
					}
				}
				return 0; // inc files not changed
			} else {
				Project.ProjErr = "Missing \"" + sFile + "\" in template folder \"" + sFolder + "\". Generation aborted.";
				return 2; // Inc file missing
			}
		}

		// return list of include files
		List<string> IncludeFiles(string str) {
			var list = new List<string>();

			// get include files
			string pattern = "<!--##include ([\\S]*?)/([\\S]*?)##-->";
			foreach (Match match in Regex.Matches(str, pattern, RegexOptions.IgnoreCase)) { // loop through all matches
				string sFolder = match.Groups[1].Value; // template folder
				var sExt = Project.ProgramLanguage == "C#" ? "cs" : "vb"; // extension
				sFolder = sFolder.Replace("*", sExt); // get match
				if (!list.Contains(sFolder))
					list.Add(sFolder);
			} // end for
			return list;
		}
	}
}
