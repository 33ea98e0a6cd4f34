/*
 * Generates a project's output in two passes that share Project.ControlList. A test run walks the
 * same steps as a real run but only registers items in that list and counts them; the real run
 * reads each item's ItemGen flag to decide whether to write or copy it. GenerateScript sets the
 * order: table preparation, database files, source copies, per-table scripts, charts and fields,
 * project-level files from GenMisc, other scripts, and web.config last. The current table, chart
 * and field are selected on Project.DB before each generator call, and CheckCond reads that
 * selection. In a real run, a non-empty Project.ProjErr or a cancelled status stops generation
 * early.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Net.Mail;
using System.Security.Cryptography;

namespace DORLERO
{
	public partial class AGP
	{
		/// <summary>
		/// Keeps up to maxCount numbered copies, with (1) the newest. With maxCount 3 and existing
		/// copies (1), (2) and (3), the search stops at (4) and index becomes 3. Then (3) is
		/// deleted, (2) is copied to (3), (1) to (2), and the project is copied to (1). Any error
		/// is swallowed after the status window is closed.
		/// </summary>
		void BackupProject(string projFile, string backupFolder, int maxCount) 
		{
		    try {
                if (!File.Exists(projFile)) return;
                string s = "Backing up project " + common.GetFileName(projFile);
                AGPVars.STATUS.ShowStatus2(lhWnd, s);
                AGPVars.STATUS.DispStatus("Please wait...");
                common.ForceFolder(backupFolder);
                string baseName = common.GetFileNameWithoutExtension(projFile);
                string fileExt = common.GetFileExtension(projFile);
                int index = 1;
                string backupFile = common.ProperFolderName(backupFolder) + BackupFileName(baseName, fileExt, index);
                // Finds the first missing index, so a gap in the numbering stops the search there.
                while (File.Exists(backupFile)) {
                    index += 1;
                    backupFile = common.ProperFolderName(backupFolder) + BackupFileName(baseName, fileExt, index);
                }
                index -= 1;
                // Walks downward so each copy is moved into the next slot before that slot is
                // overwritten.
                for (int i = index; i >= 1; i--) {
                    backupFile = common.ProperFolderName(backupFolder) + BackupFileName(baseName, fileExt, i);
                    // Copies with index maxCount or higher are deleted rather than shifted, which
                    // keeps the number of backups bounded.
                    if (i >= maxCount) {
                        if (File.Exists(backupFile))
                            File.Delete(backupFile);
                    }
                    else {
                        string nextBackupFile = common.ProperFolderName(backupFolder) + BackupFileName(baseName, fileExt, i + 1);
                        if (File.Exists(backupFile))
                            File.Copy(backupFile, nextBackupFile, true);
                    }
                }
                backupFile = common.ProperFolderName(backupFolder) + BackupFileName(baseName, fileExt, 1);
                File.Copy(projFile, backupFile, true);
                AGPVars.STATUS.CloseStatus();
            }
		    catch (Exception ex)
		    {
                AGPVars.STATUS.CloseStatus();
            }
		}

		/// <summary>
		/// For example, ("proj", "xml", 2) gives "proj(2).xml", and an empty extension gives
		/// "proj(2)".
		/// </summary>
		string BackupFileName(string FileName, string FileExt, int Index)
		{
			return FileName + "(" + Index.ToString() + ")" + (String.IsNullOrEmpty(FileExt) ? String.Empty : "." + FileExt);
		}

	    /// <summary>
	    /// Deletes files matching "*." + Ext directly in Folder, not in subfolders; ExceptionList
	    /// holds bare file names, compared case-sensitively.
	    /// </summary>
	    void DelFiles(string Folder, string Ext, List<string> ExceptionList)
	    {
			string[] fileList = Directory.GetFiles(Folder, "*." + Ext);
			foreach (string filename in fileList) {
				string name = common.GetFileName(filename);
				if (! ExceptionList.Contains(name))
					File.Delete(filename);
			}
	    }

        // main routine to generate scripts
		int GenerateScript(bool testrun)
		{
			// cnt sums the counts from every step and is the return value in both modes.
			int cnt = 0;

			CheckProjectID();
			LoadProjectVariables();

			AGPVars.gen_count_all = 0;
			bool success = true;

			foreach (AGPTable Tbl in Project.DB._Tables)
			{
				// Dashboards and custom reports drop any stored custom SQL error before the checks
				// below.
				if ((Tbl.TblReportType == "dashboard" || Tbl.TblReportType == "custom") && Tbl.TblCustomError != string.Empty)
					Tbl.TblCustomError = string.Empty;
				// && binds tighter than ||, so TblGen is turned off for a table that is neither
				// dashboard nor custom and has no fields, or for a dashboard with no dashboard
				// items.
				if ((Tbl.TblReportType != "dashboard" && Tbl.TblReportType != "custom") && Tbl.FieldCount <= 0 ||
					Tbl.TblReportType == "dashboard" && Tbl.DashboardCount <= 0)
					Tbl.TblGen = false;
				// A remaining custom error excludes custom views and reports; other table types
				// lose both the error and the custom SQL and can still be generated.
				if (!string.IsNullOrEmpty(Tbl.TblCustomError)) {
					if (Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "REPORT") {
						Tbl.TblGen = false;
					} else {
						Tbl.TblCustomError = string.Empty;
						Tbl.TblCustomSQL = string.Empty;
					}
				}
				// The table must be current before LoadTableVariables reads its settings.
				Project.DB.SetTableItem(Tbl.TblName);
				LoadTableVariables(Tbl);
			}
			// Total for the progress display, taken after TblGen has been adjusted above.
			AGPVars.gen_count_all = GetGenCount();
			AGPVars.gen_count = 0;
			if (success)
			{
			    // The main database and each linked database may each have a file to copy.
			    cnt += GenDB(Project.DB, testrun);

				foreach (AGPLinkDatabase db in Project.LinkDBs)
					cnt += GenDB(db, testrun);
				// In a real run, CopySource first runs as a test to count its items, then passes
				// that total to the real pass; the progress display is reset afterwards.
				if (testrun) {
					cnt += CopySource(testrun, 0);
				} else {
					int totalcnt = CopySource(true, 0);
					cnt += CopySource(testrun, totalcnt);
					ShowProgress(0);
				}
			    // In a test run the error is cleared so the rest of the list is still built; in a
			    // real run generation stops here.
			    if (! string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())
			    {
					if (testrun) {
						Project.ProjErr = String.Empty;
					} else {
						return cnt;
					}
				}
			}

			// Tables that are not generated themselves can still have units listed in
			// TblSysGenUnits, which GenTableUnit checks per unit id.
			for (int i = 1; i <= Project.DB.TableCount; i++)
			{
				AGPTable Tbl = Project.DB.TableSeq(i);
				if (Tbl.TblGen || ! string.IsNullOrEmpty(Tbl.TblSysGenUnits))
				{
					Project.DB.SetTableSeq(i);
					LoadTableVariables(Tbl);
					    cnt += GenTableScript(Tbl, testrun);
					    if (testrun && cnt > 0) {
						    break;
					    }
                        if (! testrun && (! string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
						    return cnt;
				}
				// Charts and fields are generated only for tables with TblGen set.
				if (Tbl.TblGen)
				{
				    for (int j = 1; j <= Tbl.ChartCount; j++)
				    {
					    AGPChart Chart = Tbl.ChartSeq(j);
					    bool chk = false;
					    // Only charts marked to be shown are selected as current and generated.
					    if (Chart.ShowChart)
					    {
						    Project.DB.SetTableItem(Tbl.TblName);
						    Tbl.SetChartItem(Chart.ChartName);
						    chk = true;
					    }
					    if (chk) {
						    cnt += GenChartScript(Chart, testrun);
						    if (! testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
							    return cnt;
					    }
				    }

					for (int k = 1; k <= Tbl.FieldCount; k++)
					{
						AGPField fld = Tbl.FieldSeq(k);
						if (fld.FldGenerate)
						{
							// Table and field are selected again before each field so the current
							// items match fld when GenFieldScript and CheckCond read them.
							Project.DB.SetTableSeq(i);
							Tbl.SetFieldSeq(k);
							cnt += GenFieldScript(fld, testrun);
							if (! testrun && (! string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
								return cnt;
						}
					}
				}
			}

			if (success)
			{
				cnt += GenMisc(testrun);
			    if (! testrun && (! string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
				{
					return cnt;
				}

				// Several script types are handled in one call, given as a comma-separated list.
				cnt += GenOtherScript(testrun, "other,simple,system,inline,codebehind", true);
			    if (! testrun && (! string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
				{
					return cnt;
				}
			}

			// web.config is handled last, outside the success branch, and in a real run this final
			// check looks at ProjErr only.
			cnt += GenOtherScript(testrun, "web.config", true);
			if (! testrun && ! string.IsNullOrEmpty(Project.ProjErr))
			{
				return cnt;
			}

			return cnt;
		}

		/// <summary>
		/// Makes variable names unique, ignoring letter case, by appending "_1", "_2" and so on.
		/// Table names are checked against the database variable and against each other, with
		/// generated tables first so they keep their names. Chart variables and field parameters
		/// are then checked within each table, and fields are also checked against all table names.
		/// </summary>
		void CheckTblVar()
		{
			List<string> TblVarLists = new List<string>();
			List<string> CtrlTblVarLists = new List<string>();
			string varKey = string.Empty, ctrlid = string.Empty;
			bool IgnoreCase = true;
			varKey = Project.DB.DBVar;
			if (IgnoreCase)
				varKey = varKey.ToLowerInvariant(); // insensitive
			TblVarLists.Add(varKey);
			// OrderBy is a stable sort, so tables keep their relative order within the generated
			// and non-generated groups.
			List<AGPTable> workList = Project.DB._Tables.OrderBy(x => x.TblGen ? 0 : 1).ToList();
			foreach (AGPTable Tbl in workList)
			{
				if (Tbl.TblLoaded)
				{
					int k = 0;
					string varname = Tbl.TblVar;
					varKey = varname;
					if (IgnoreCase)
						varKey = varKey.ToLowerInvariant(); // insensitive
					// For example, two loaded tables with TblVar "orders" give "orders" for the
					// first and "orders_1" for the second.
					while (TblVarLists.Exists(v => v == varKey))
					{
						k += 1;
						varname = Tbl.TblVar + "_" + k.ToString();
						varKey = varname;
						if (IgnoreCase)
							varKey = varKey.ToLowerInvariant(); // insensitive
					}
					if (Tbl.TblGen)
					{
						foreach (AGPControl Ctrl in Project.Controls)
						{
							ctrlid = Ctrl.CtrlID;
							if (IgnoreCase)
								ctrlid = ctrlid.ToLowerInvariant();
							if (Ctrl.CtrlType == "table" || Ctrl.CtrlType == "report")
							{
								// For generated tables, a name is also rejected when name plus "_"
								// plus the id of a table or report control is already taken; k
								// keeps counting from the loop above.
								while (TblVarLists.Exists(v => v == varKey + "_" + ctrlid || v == varKey))
								{
									k += 1;
									varname = Tbl.TblVar + "_" + k.ToString();
									varKey = varname;
									if (IgnoreCase)
										varKey = varKey.ToLowerInvariant(); // insensitive
								}
							}
						}
					}
					if (varname != Tbl.TblVar)
						Tbl.TblVar = varname;
					varKey = Tbl.TblVar;
					if (IgnoreCase)
						varKey = varKey.ToLowerInvariant(); // insensitive
					TblVarLists.Add(varKey);
				}
			}
			foreach (AGPTable Tbl in Project.DB._Tables)
			{
				if (Tbl.TblLoaded && (Tbl.TblGen || ! string.IsNullOrEmpty(Tbl.TblSysGenUnits)))
				{
					// k is shared by the charts and fields of one table, so suffixes continue
					// across them rather than restarting for each item.
					int k = 0;
					CtrlTblVarLists.Clear();
					foreach (AGPChart Chart in Tbl._Charts)
					{
						string varname = Chart.ChartVar;
						varKey = varname;
						if (IgnoreCase)
							varKey = varKey.ToLowerInvariant(); // insensitive
						while (CtrlTblVarLists.Exists(v => v == varKey))
						{
							k += 1;
							varname = Chart.ChartVar + "_" + k.ToString();
							varKey = varname;
							if (IgnoreCase)
								varKey = varKey.ToLowerInvariant(); // insensitive
						}
						if (varname != Chart.ChartVar)
							Chart.ChartVar = varname;
						varKey = Chart.ChartVar;
						if (IgnoreCase)
							varKey = varKey.ToLowerInvariant(); // insensitive
						CtrlTblVarLists.Add(varKey);
					}
					foreach (AGPField fld in Tbl._Fields)
					{
						string varname = fld.FldParm;
						varKey = varname;
						if (IgnoreCase)
							varKey = varKey.ToLowerInvariant(); // insensitive
						// Field parameters must also differ from every table variable.
						while (CtrlTblVarLists.Exists(v => v == varKey) || TblVarLists.Exists(v => v == varKey))
						{
							k += 1;
							varname = fld.FldParm + "_" + k.ToString();
							varKey = varname;
							if (IgnoreCase)
								varKey = varKey.ToLowerInvariant(); // insensitive
						}
						// A clashing field keeps FldParm and gets FldVar "x_" plus the new name;
						// parameter "orders" clashing with a table gives FldVar "x_orders_1".
						if (varname != fld.FldParm)
							fld.FldVar = "x_" + varname;
						varKey = varname;
						if (IgnoreCase)
							varKey = varKey.ToLowerInvariant(); // insensitive
						CtrlTblVarLists.Add(varKey);
					}
				}
			}
		}

		/// <summary>
		/// Adds id to the comma-separated list, dropping empty entries and duplicates: ("", "list")
		/// gives "list", and ("a,b", "a") gives "a,b".
		/// </summary>
		string AddSysGenUnits(string units, string id)
		{
			List<string> sysunits = units.Split(',').ToList();
			if (! sysunits.Contains(id))
				sysunits.Add(id);
			sysunits = sysunits.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
			return String.Join(",", sysunits.ToArray());
		}

		/// <summary>
		/// A unit is produced for a table when three things hold. The table is generated or lists
		/// sId in TblSysGenUnits. The unit type fits the table type: "table" for TABLE, VIEW,
		/// CUSTOMVIEW and LINKTABLE, or "report" for REPORT. And sCond holds with this table as
		/// current.
		/// </summary>
		bool GenTableUnit(AGPTable Tbl, string sId, string sType, string sCond)
		{
			bool chk = false;

			chk = Tbl.TblGen;
			if (! string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
				string[] sysunits = Tbl.TblSysGenUnits.Split(',');
				foreach (string sysunit in sysunits) {
					if (sysunit == sId) {
						chk = true;
						break;
					}
				}
			}
			if (chk) {
				if (sType == "table" && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "LINKTABLE"))
					chk = true;
				else if (sType == "report" && Tbl.TblType == "REPORT")
					chk = true;
				else
					chk = false;
			}
			if (chk) {
				// CheckCond reads the current table, so it is selected first.
				Project.DB.SetTableItem(Tbl.TblName);
				chk = CheckCond(sCond);
			}
			return chk;
		}

		/// <summary>
		/// Copies a database file into the application's database folder for file-based databases.
		/// Returns 1 only when a copy fails, with ProjErr set, and 0 otherwise, including when
		/// nothing is copied or registered.
		/// </summary>
		int GenDB(AGPDatabase_base DBObj, bool testrun)
		{
			string DBPath = string.IsNullOrEmpty(DBObj.DBPath) ? string.Empty : DBObj.DBPath;
			string outfolder = string.Empty;
			string approotfolder = Project.AppRootFolder.Trim();
			approotfolder = common.ProperFolderName(approotfolder);
			string uploadpath = string.IsNullOrEmpty(Project.UploadPath) ? string.Empty : Project.UploadPath;
			// A leading "~" and one following slash are removed, so "~/uploads" becomes "uploads".
			// A relative upload folder is then created under the application root and web root.
			if (uploadpath.Length >= 1 && uploadpath.Substring(0, 1) == "~")
			{
				uploadpath = uploadpath.Substring(1);
				if (uploadpath.Length >= 1 && (uploadpath.Substring(0, 1) == "/" || uploadpath.Substring(0, 1) == "\\"))
					uploadpath = uploadpath.Substring(1);
			}
			if (! string.IsNullOrEmpty(uploadpath) && ! uploadpath.Contains("://") && ! uploadpath.StartsWith("\\\\"))
			{
				outfolder = approotfolder + common.ProperFolderName(GetFolderByID("_wwwroot")) + uploadpath;
				common.ForceFolder(outfolder);
			}
			string sourceFilePath = string.Empty;
			string DataSource = string.Empty;
			// From here on, outfolder is the application root again, as the base for the database
			// folder.
			outfolder = approotfolder;
			string copiedFilePath = string.Empty;
			if (DBPath.Length >= 1 && DBPath.Substring(0, 1) == "~")
			{
				DBPath = DBPath.Substring(1);
				if (DBPath.Length >= 1 && (DBPath.Substring(0, 1) == "/" || DBPath.Substring(0, 1) == "\\"))
					DBPath = DBPath.Substring(1);
			}
			DBPath = common.ProperFolderName(GetFolderByID("_wwwroot")) + DBPath;
			// Access and SQLite use their stored physical path; other types have a file only when
			// the connection string contains both AttachDbFilename and "\SQLExpress".
			if (DBObj.DBType == "ACCESS" || DBObj.DBType == "SQLITE") {
				sourceFilePath = DBObj.DBPhyPath;
			} else {
				if (!string.IsNullOrEmpty(DBObj.DBConnstr)) {
					int i = DBObj.DBConnstr.IndexOf("AttachDbFilename", StringComparison.InvariantCultureIgnoreCase);
					int j = DBObj.DBConnstr.IndexOf("\\SQLExpress", StringComparison.InvariantCultureIgnoreCase);
					if (i >= 0 && j >= 0) {
						// The value runs from the '=' after AttachDbFilename to the next ';' or to
						// the end, so "AttachDbFilename=C:\d\a.mdf;" gives "C:\d\a.mdf".
						j = DBObj.DBConnstr.IndexOf("=", i);
						int endPos = DBObj.DBConnstr.IndexOf(";", i);
						if (j >= 0) {
							if (endPos >= 0)
								sourceFilePath = DBObj.DBConnstr.Substring(j + 1, endPos - j - 1);
							else
								sourceFilePath = DBObj.DBConnstr.Substring(j + 1);
						}
					}
				}
			}
			DataSource = common.GetFileName(sourceFilePath);
			if (! string.IsNullOrEmpty(DBPath))
			{
			    outfolder = PathCombine(outfolder, DBPath);
			}
			copiedFilePath = outfolder + DataSource;
			if (File.Exists(sourceFilePath))
			{
				// The copy is made only for a folder that is neither a UNC path nor one containing
				// ':'.
				if (! DBPath.StartsWith("\\\\") && DBPath.IndexOf(":") < 0)
				{
				    bool copyerr = false;
					if (!string.IsNullOrEmpty(outfolder) && ! Directory.Exists(Path.GetFullPath(outfolder)))
					{
						int answer = 0;
						// With no database path the folder is created without asking. Otherwise
						// answer 0, the first button "Yes", creates it, and any other answer
						// records a message and skips the copy.
						if (string.IsNullOrEmpty(DBPath)) {
							answer = 0;
						} else {
							answer = AGPVars.STATUS.ShowStatus3("Folder does not exist", "Destination folder '" + outfolder + "' for database '" + DataSource + "' does not exist.\r\n\r\nDo you want to create it?", "Yes,No");
						}
						if (answer == 0) {
							common.ForceFolder(outfolder);
						} else {
							AGPVars.STATUS.SendMessage("Database Folder " + outfolder + " not created. Database will not be copied. Make sure you set up the correct database path for the " + AGPVars.ProjectType + " scripts to work correctly.", true);
							copyerr = true;
						}
					}
					bool copy = false;
					// copy database to destination folder
					if (! string.IsNullOrEmpty(outfolder) && Directory.Exists(Path.GetFullPath(outfolder)))
					{
						// Nothing is copied when source and target resolve to the same file.
						if (Path.GetFullPath(sourceFilePath) != Path.GetFullPath(copiedFilePath))
						{
							string id = DBObj.DBID;
							if (string.IsNullOrEmpty(id))
								id = "db";
							// The item id is "@" plus the lower-cased database id, or "@db" when
							// the database has none.
							id = "@" + id.ToLowerInvariant();
							if (testrun)
							{
								Project.ControlList.Add(id, DataSource, true, "Copy database");
								Project.ControlList.Item(id).ItemHasHeaderFooter = false;
							} else {
								// The real run copies only when the test run registered the item
								// and it is still marked for generation.
								if (Project.ControlList.ItemExist(id))
									copy = Project.ControlList.Item(id).ItemGen;
								if (copy)
									UpdateProgress();
							}
						}
					}
					try {
						if (copy && ! copyerr && ! testrun) {
							File.Copy(sourceFilePath, copiedFilePath, true);
							// An .mdf file takes its log file along, so "a.mdf" also copies
							// "a_log.ldf" when that file exists.
							if (sourceFilePath.EndsWith(".mdf"))
							{
								sourceFilePath = sourceFilePath.Substring(0, sourceFilePath.Length - 4) + "_log.ldf";
								copiedFilePath = copiedFilePath.Substring(0, copiedFilePath.Length - 4) + "_log.ldf";
								if (File.Exists(sourceFilePath))
									File.Copy(sourceFilePath, copiedFilePath, true);
							}
						}
					} catch (Exception e) {
						string FileName = common.GetFileName(copiedFilePath);
						Project.ProjErr = "Failed to copy file '" + FileName + "'. Error: " + e.Message + ".";
						return 1;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Path.Combine returns RelPath unchanged when it is rooted, and GetFullPath resolves ".."
		/// segments and resolves relative results against the current directory.
		/// </summary>
		string PathCombine(string BasePath, string RelPath)
		{
			return Path.GetFullPath(Path.Combine(BasePath, RelPath));
		}

		void LoadProjectVariables()
		{
			// Clears the overwrite-all choice stored by an earlier run.
			AGPVars.p_sOverwriteAll = String.Empty;
		}

		/// <summary>
		/// Evaluates a condition string. Comma-separated terms must all hold; each term has the
		/// form "object/property/operator/values", and any one of the '|'-separated values may
		/// match. Objects are ctrl, proj, db, table and field, read from the current items. With a
		/// "function/" prefix, the object names a static method of condition and the property names
		/// the type to convert to. Example: "table/TblType/eq/TABLE|VIEW" holds when the current
		/// table type is TABLE or VIEW. An empty string, a term with fewer than four parts, an
		/// unknown object or operator, and any exception all count as true.
		/// </summary>
		bool CheckCond(string str, System.Xml.XmlNode node = null)
		{
		    try {
                if (string.IsNullOrEmpty(str)) return true;
                bool chk = true;
                string[] list = str.Split(',');
                foreach (string s2 in list)
                {
                    string s = s2.Trim();
                    bool functioncond = false;
                    // The length test requires at least one character after "function/".
                    if (s.Length > 9 && s.Substring(0, 9).ToLowerInvariant() == "function/") {
                        s = s.Substring(9).Trim();
                        functioncond = true;
                    }
                    string[] conds = s.Split('/');
                    chk = false;
                    if (conds.Length >= 4)
                    {
                        string obj = conds[0];
                        string prp = conds[1];
                        string oper = conds[2];
                        string values = conds[3];
                        object val1 = null;
                        string valtype = "String";
                        object val2 = null;
                        string[] lval = values.Split('|');
                        chk = false;
                        if (functioncond) {
                            // The method is invoked with no target and no arguments, so it must be
                            // static and parameterless; if it is not found, val1 stays null.
                            System.Reflection.MethodInfo method = typeof(DORLERO.condition).GetMethod(obj);
                            if (method != null)
                                val1 = common.cData(method.Invoke(null, null), prp);
                        } else {
					        System.Reflection.PropertyInfo Prp = null;
					        switch (obj.ToLowerInvariant())
					        {
						    case "ctrl":
							    Prp = Project.CurrentControl().GetType().GetProperty(prp);
							    if (Prp != null)
							    {
								    val1 = Prp.GetValue(Project.CurrentControl(), null);
								    valtype = common.getTypeName(Prp.PropertyType.FullName);
							    }
							    break;
						    case "proj":
							    Prp = Project.GetType().GetProperty(prp);
							    if (Prp != null) {
								    val1 = Prp.GetValue(Project, null);
								    valtype = common.getTypeName(Prp.PropertyType.FullName);
							    } else {
								    // extendend property
								    AGPProject.AGProperty af = Project.Properties.Find(delegate(AGPProject.AGProperty p) { return p.Id == prp; });
								    if (af != null) {
									    val1 = af.Value;
									    valtype = af.Type;
									    val1 = common.cData(val1, valtype);
								    }
							    }
							break;
						    case "db":
							    Prp = Project.DB.GetType().GetProperty(prp);
							    if (Prp != null)
							    {
								    val1 = Prp.GetValue(Project.DB, null);
								    valtype = common.getTypeName(Prp.PropertyType.FullName);
							    }
							break;
						    case "table":
							// When an XML node is given, the table property is read as an
							// attribute of that node instead of from the current table.
							if (node == null) {
							    Prp = Project.DB.CurrentTableItem.GetType().GetProperty(prp);
							    if (Prp != null)
							    {
								    val1 = Prp.GetValue(Project.DB.CurrentTableItem, null);
								    valtype = common.getTypeName(Prp.PropertyType.FullName);
							    }
							} else {
								val1 = common.GetNodeAtt(node, prp);
								valtype = "String";
							}
							break;
						    case "field":
							    Prp = Project.DB.CurrentTableItem.CurrentFieldItem.GetType().GetProperty(prp);
							    if (Prp != null)
							    {
								    val1 = Prp.GetValue(Project.DB.CurrentTableItem.CurrentFieldItem, null);
								    valtype = common.getTypeName(Prp.PropertyType.FullName);
							    }
							break;
						    default:
							    chk = true;
							    break;
					        }
                        }
						// chk is already true here only for an unknown object, which skips the
						// comparison.
						if (! chk) {
							foreach (string val in lval)
							{
								if (chk) break;
								if (functioncond) {
									val2 = common.cData(val, prp);
								} else {
							        // Control values are only unquoted; other values are converted
							        // to the property's type.
							        if (obj.ToLowerInvariant() == "ctrl") {
								        val2 = common.NoQuote(val);
							        } else {
								        val2 = common.cData(val, valtype);
							        }
								}
								switch (oper.ToLowerInvariant())
								{
								case "eq":
									// Comparisons go through Convert.ToString, so a property that
									// was not found (null) equals an empty value.
									if (Convert.ToString(val1) == Convert.ToString(val2))
										chk = true;
									break;
								case "ne":
									if (Convert.ToString(val1) != Convert.ToString(val2))
										chk = true;
									break;
								case "gt":
									// Numeric operators convert both sides to Int32; a value that
									// cannot be converted throws, and the catch below treats the
									// whole condition as true.
									if (Convert.ToInt32(val1) > Convert.ToInt32(val2))
										chk = true;
									break;
								case "ge":
									if (Convert.ToInt32(val1) >= Convert.ToInt32(val2))
										chk = true;
									break;
								case "lt":
									if (Convert.ToInt32(val1) < Convert.ToInt32(val2))
										chk = true;
									break;
								case "le":
									if (Convert.ToInt32(val1) <= Convert.ToInt32(val2))
										chk = true;
									break;
								case "in":
									// "in" holds when the property text contains the listed text,
									// and "ni" when it does not.
									if (Convert.ToString(val1).IndexOf(Convert.ToString(val2)) >= 0)
										chk = true;
									break;
								case "ni":
									if (Convert.ToString(val1).IndexOf(Convert.ToString(val2)) < 0)
										chk = true;
									break;
								default:
									chk = true;
									break;
								}
							}
						}
                    }
                    else
                    {
                        chk = true;
                    }
                    // The first failing term ends the loop, so later terms are not evaluated.
                    if (!chk)
                        break;
                }
                return chk;
            }
		    catch
		    {
                return true;
            }
        }

		// create output folders
		void CreateOutputFolders()
		{
			// Each folder control's folder is passed to OutDSN with no file name: the compat
			// folder in AppCompat mode, otherwise the normal one. The security folder and folders
			// whose JSON setting contains "{" are skipped.
			for (int i = 1; i <= Project.ControlCount; i++)
			{
				AGPControl Ctrl = Project.ControlItem(i);
				if (Ctrl.CtrlType.ToLowerInvariant() == "folder")
				{
					if (Project.AppCompat)
					{
						if (! string.IsNullOrEmpty(Ctrl.CtrlOFolderCompat) && Ctrl.CtrlOFolderCompat != "_security")
							OutDSN(Ctrl.CtrlOFolderCompat, "", false);
					} else {
						if (! string.IsNullOrEmpty(Ctrl.CtrlOFolder) && Ctrl.CtrlOFolder != "_security" && ! Ctrl.CtrlOFolderJson.Contains("{"))
							OutDSN(Ctrl.CtrlOFolder, "", false);
					}
				}
			}
		}

		/// <summary>
		/// Joins the folder looked up by Id with Folder using '/', so ("_images", "icons") with
		/// folder "images" gives "images/icons". An empty Id returns Folder unchanged, and an
		/// unknown Id gives "/icons" because the lookup returns an empty string.
		/// </summary>
		string GetFolder(string Id, string Folder)
		{
		    string ret = string.Empty;
			if (! String.IsNullOrEmpty(Id))
			{
				ret = GetFolderByID(Id);
				if (Folder != String.Empty)
				{
					if (! ret.EndsWith("\\") && ! ret.EndsWith("/"))
						ret += "/";
					ret += Folder;
				}
			} else {
			    ret = Folder;
			}
			return ret;
		}

		/// <summary>
		/// Finds the first folder control whose id matches Id in any letter case. In AppCompat mode
		/// the compat folder is preferred, with the normal folder as fallback; returns empty when
		/// no control matches.
		/// </summary>
		string GetFolderByID(string Id)
		{
			for (int i = 1; i <= Project.ControlCount; i++)
			{
	            AGPControl Ctrl = Project.ControlItem(i);
				if (Ctrl.CtrlType.ToLowerInvariant() == "folder" && Ctrl.CtrlID.ToLowerInvariant() == Id.ToLowerInvariant())
				{
					if (Project.AppCompat)
					{
						if (! string.IsNullOrEmpty(Ctrl.CtrlOFolderCompat))
							return Ctrl.CtrlOFolderCompat;
						else
							return Ctrl.CtrlOFolder;
					} else {
						return Ctrl.CtrlOFolder;
					}
				}
			}
			return string.Empty;
		}

		// generate other web pages
		int GenMisc(bool testrun)
		{
		    int ret = 0;
		    string srcfile = string.Empty;
            // The config file is named after the project id, so id "abc" gives "abc.xml".
            string tarfile = Project.ProjID + ".xml";
		    // A test run registers each item in ControlList and counts it; a real run produces an
		    // item only when it is absent from the list or has ItemGen set.
		    if (testrun)
		    {
			    Project.ControlList.Add("@config", tarfile, true, "Create project config file");
			    Project.ControlList.Item("@config").ItemHasHeaderFooter = false;
				ret += 1;
		    } else {
			    bool chk = true;
			    if (Project.ControlList.ItemExist("@config"))
				    chk = Project.ControlList.Item("@config").ItemGen;
			    if (chk)
			    {
				string outfolder = Project.AppRootFolder.Trim();
				// The config file goes into the project variable plus the security folder, under
				// the application root and web root.
				string securityFolder = Project.ProjVar + GetFolderByID("_security");
				outfolder = common.ProperFolderName(outfolder) + common.ProperFolderName(GetFolderByID("_wwwroot")) + common.ProperFolderName(securityFolder);
				common.ForceFolder(outfolder);
				// A placeholder default.cshtml containing a single space is written next to the
				// config file.
				SaveDataToFile(outfolder + "default.cshtml", " ", false);
				AGPVars.STATUS.SendMessage("Creating project config file " + tarfile + "...\r\n", false);
				// ret is set to 1 rather than increased; in a real run it is still 0 at this
				// point.
				if (CreateConfigFile(outfolder + tarfile)) ret = 1;
				WriteGenLog(outfolder + tarfile);
				UpdateProgress();
			    }
		    }

		    if (! string.IsNullOrEmpty(Project.CSS))
		    {
			    string fname = common.GetFileName(Project.CSS);
			    string css = GetFolderByID("_css");
			    tarfile = OutDSN(css, fname, testrun);
			    // The CSS file is registered or copied only when its target path differs from the
			    // source path.
			    if (Project.CSS != tarfile)
			    {
				    if (testrun)
				    {
					    Project.ControlList.Add("@cssfile", tarfile, true, "Copy user CSS");
					    Project.ControlList.Item("@cssfile").ItemHasHeaderFooter = false;
						ret += 1;
					} else {
					    bool chk = true;
					    if (Project.ControlList.ItemExist("@cssfile"))
						    chk = Project.ControlList.Item("@cssfile").ItemGen;
					    if (chk && File.Exists(Project.CSS))
					    {
						    AGPVars.STATUS.SendMessage("Copying css " + fname + "...\r\n", false);
						    File.Copy(Project.CSS, tarfile, true);
						    WriteGenLog(tarfile);
						    UpdateProgress();
					    }
					}
				}
			}

		    srcfile = Project.HeaderLogo;
		    // The logo is handled only when its file exists, in both modes.
		    if (! string.IsNullOrEmpty(srcfile) && File.Exists(srcfile))
		    {
			    string fname = common.GetFileName(srcfile);
			    tarfile = fname;
			    if (testrun)
			    {
				    Project.ControlList.Add("@logo", tarfile, true, "Copy logo");
				    Project.ControlList.Item("@logo").ItemHasHeaderFooter = false;
				    ret += 1;
			    } else {
				    string imgfolder = GetFolderByID("_images");
				    string logoFile = OutDSN(imgfolder, fname, testrun);
				    bool chk = true;
				    if (Project.ControlList.ItemExist("@logo"))
					    chk = Project.ControlList.Item("@logo").ItemGen;
				    if (chk)
				    {
					    AGPVars.STATUS.SendMessage("Copying logo...\r\n", false);
					    File.Copy(srcfile, logoFile, true);
					    UpdateProgress();
				    }
		            }
		    }

		    srcfile = Project.FavIcon;
		    if (! string.IsNullOrEmpty(srcfile))
		    {
			    string wwwfolder = GetFolderByID("_wwwroot");
			    if (CopyFileToDest("@favicon", "Copying favicon...", "Copy favicon", srcfile, wwwfolder, testrun))
					ret += 1;
		    }

		    AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
		    tarfile = string.Empty;
		    if (Project.MultiLanguage)
			    tarfile = Project.LanguageFiles;
		    else
			    tarfile = Project.DefaultLanguageFile;
		    if (! string.IsNullOrEmpty(tarfile))
		    {
			    // parm and tarfileids come from the same split, so index i pairs each language
			    // file with its id.
			    string[] parm = tarfile.Split(',');
			    string langFolder = GetFolderByID("_language");
			    string[] tarfileids = tarfile.Split(',');
			    for (int k = 0; k < tarfileids.Length; k++)
			    {
				    tarfileids[k] = Project.Language.GetFileId(tarfileids[k]);
			    }
			    for (int i = 0; i < parm.Length; i++)
			    {
				    string langmodule = parm[i];
				    string tarfileid = tarfileids[i];
				    srcfile = AGPVars.doublequote(langmodule, 0);
				    string id = srcfile;
				    if (CreateLangFile("@lang_" + id, "Creating language file " + id + "...", "Create language file", 
						AGPVars.LanguageFolder + "\\" + srcfile, langFolder, id, testrun, Project.MultiLanguage, false))
						ret += 1;
				    if (CopyLocaleFile(tarfileid, testrun))
						ret += 1;
			    }
			    // The "en" locale is always copied, and is added separately when no listed file
			    // has that id.
			    if (! tarfileids.Contains("en"))
			    {
				    if (CopyLocaleFile("en", testrun))
					    ret += 1;
			    }
		    }

		    return ret;
		}

		// create project config file
        bool CreateConfigFile(string outfile)
        {
            // Builds the project config XML. It holds a configuration element with the generation
            // date, a project element with id, file, name, product, version, timestamp, language
            // folder and default user levels, and one table element per loaded table. Returns
            // false only for an empty path; save errors are not caught here.
            if (!string.IsNullOrEmpty(outfile))
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration xmlDecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                System.Xml.XmlElement root = doc.DocumentElement;
                doc.InsertBefore(xmlDecl, root);
                System.Xml.XmlElement configElement = doc.CreateElement(string.Empty, "configuration", string.Empty);
                // The date is written as zero-padded year/month/day, separated by '/'.
                configElement.SetAttribute("date", common.ZeroPad(DateTime.Now.Year, 4) + "/" + common.ZeroPad(DateTime.Now.Month, 2) + "/" + common.ZeroPad(DateTime.Now.Day, 2));
                configElement.SetAttribute("author", "pelbeDex Technology Ltd.");
                doc.AppendChild(configElement);
                string projid = Project.ProjID;
                string relatedProj = Project.AppRelatedProject;
                string relatedId = string.Empty;
                if (! string.IsNullOrEmpty(relatedProj))
                {
                    // The related project's ProjID is used only when its file loads and its root
                    // element is "project"; load errors are ignored and the attribute is then
                    // omitted.
                    if (File.Exists(relatedProj))
                    {
                        System.Xml.XmlDocument relatedDoc = new System.Xml.XmlDocument();
                        try {
                            relatedDoc.Load(relatedProj);
                            System.Xml.XmlElement relatedRoot = relatedDoc.DocumentElement;
                            if (relatedRoot.Name?.ToLowerInvariant() == "project")
                                relatedId = common.GetNodeAtt(relatedRoot, "ProjID");
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }

                System.Xml.XmlElement projectElement = doc.CreateElement(string.Empty, "project", string.Empty);
                projectElement.SetAttribute("id", projid);
                projectElement.SetAttribute("file", AGPVars.ProjectFileName);
                projectElement.SetAttribute("name", Project.ProjVar);
                projectElement.SetAttribute("product", AGPVars.ProductName);
                projectElement.SetAttribute("version", AGPVars.ProductVersion);
				string datetime = common.ZeroPad(DateTime.Now.Year, 4) + "/" + common.ZeroPad(DateTime.Now.Month, 2) + "/" + common.ZeroPad(DateTime.Now.Day, 2) + " " +
					common.ZeroPad(DateTime.Now.Hour, 2) + ":" + common.ZeroPad(DateTime.Now.Minute, 2) + ":" + common.ZeroPad(DateTime.Now.Second, 2);
				projectElement.SetAttribute("datetime", datetime);
                projectElement.SetAttribute("languagefolder", GetFolderByID("_language"));
                string userLevel = Project.DB.SecDefault;
                // The anonymous level -2 is placed before the default user levels, with ';' as the
                // separator.
                userLevel = "-2,\"Anonymous\",0" + ";" + userLevel;
                projectElement.SetAttribute("userlevel", userLevel);
                if (! string.IsNullOrEmpty(relatedId))
                    projectElement.SetAttribute("relatedid", relatedId);
                configElement.AppendChild(projectElement);
                foreach (AGPTable Tbl in Project.DB._Tables)
                {
                    if (Tbl.TblLoaded)
                    {
                        System.Xml.XmlElement tableElement = doc.CreateElement(string.Empty, "table", string.Empty);
                        tableElement.SetAttribute("id", Tbl.TblVar);
                        tableElement.SetAttribute("name", Tbl.TblName);
                        tableElement.SetAttribute("caption", Tbl.TblCaption);
                        userLevel = Tbl.TblSecurity;
                        // Each table's levels start with the anonymous entry and its TblAnonymous
                        // value; for example, 0 gives "-2,\"Anonymous\",0;" followed by
                        // TblSecurity.
                        userLevel = "-2,\"Anonymous\"," + Convert.ToString(Tbl.TblAnonymous) + ";" + userLevel;
                        tableElement.SetAttribute("userlevel", userLevel);
                        tableElement.SetAttribute("priv", Tbl.TblUserLevelPriv ? "1" : "0");
                        projectElement.AppendChild(tableElement);
                    }
                }
                doc.Save(outfile);
                return true;
            }
            else
            {
                return false;
            }
        }
	}
}
