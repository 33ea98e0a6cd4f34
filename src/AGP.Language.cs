/*
 * Builds the generated project's language, locale and per-page generation output. CreateLangFile
 * reads an XML language file, normalizes its global phrases and rebuilds a project section whose
 * phrases come from translations or, failing that, from object properties read by reflection. It
 * then saves the result as XML or hands it to SaveLangToJson, which uses SaveLangNodeToJson,
 * SaveAttributeToJson and LangPhraseToJson to write JSON. GenTableScript, GenChartScript and
 * GenFieldScript queue generateFile script calls in objNodeJsScript, bump gen_file_count and
 * record each destination through WriteGenLog. Most file jobs share one pattern: a test run
 * registers or counts outputs, and a real run consults the item's ItemGen flag before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DORLERO;

namespace DORLERO
{
	public partial class AGP
	{
		/// <summary>
		/// Returns false when the input is missing or an exception occurs. A test run registers the
		/// output and returns true without reading the input. A real run returns the item's ItemGen
		/// flag, so a deselected item returns false and writes nothing.
		/// </summary>
		bool CreateLangFile(string ItemId, string ItemMsg, string ItemRemark, string infile, string outfolder, string outfile, bool testrun, bool IsMultiLanguage, bool UseJson)
		{
			// An empty path or a file that does not exist ends the job before any control-list
			// entry is made.
			if (string.IsNullOrEmpty(infile) || !File.Exists(infile))
				return false;
			string destDSN = OutDSN(outfolder, outfile, testrun);
			if (testrun)
			{
				// Test runs only register the output file name under ItemId, with header and
				// footer handling turned off, so the later real run can look the item up.
				Project.ControlList.Add(ItemId, outfile, JobType: true, Remark: ItemRemark);
				Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
				return true;
			}else{
				// An item that is not in the control list is generated by default.
				bool checkFileGen = true;
				if (Project.ControlList.ItemExist(ItemId))
					checkFileGen = Project.ControlList.Item(ItemId).ItemGen;
				if (checkFileGen)
				{
					AGPVars.STATUS.SendMessage(ItemMsg + "\r\n", false);
					try
					{
						XmlDocument xmldoc = new XmlDocument();
						xmldoc.Load(infile);
						XmlElement el = xmldoc.DocumentElement;
						string langId = Project.Language.GetFileId(outfile);
						// Month and day are not zero-padded, so the third month and fifth day are
						// written as 3 and 5 between slashes.
						el.SetAttribute("date", DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString());

						// Global phrase ids are lowercased so that id lookups match regardless of
						// case, and any imageurl has its folder placeholders resolved.
						XmlNodeList nodelist = xmldoc.SelectNodes("//global/phrase");
						foreach (XmlNode n in nodelist)
						{
							string tmpStr = common.GetNodeAtt(n, "id");
							((XmlElement)n).SetAttribute("id", tmpStr.ToLowerInvariant());
							string imageUrl = common.GetNodeAtt(n, "imageurl");
							if (!string.IsNullOrEmpty(imageUrl))
							{
								imageUrl = ConvertImageUrl(imageUrl);
								((XmlElement)n).SetAttribute("imageurl", imageUrl);
							}
						}

						// Every existing project element is removed and one empty project element
						// is appended, so the project section is rebuilt each time instead of
						// merged with the input's content.
						nodelist = xmldoc.SelectNodes("//project");
						foreach (XmlNode n in nodelist)
							n.ParentNode.RemoveChild(n);
						XmlElement xmlproject = xmldoc.CreateElement("project");
						el.AppendChild(xmlproject);

						// project phrases
						string attrList = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageProjectAttributes");
						// The registry value is a comma-separated list of property names, and each
						// entry is trimmed. When IsMultiLanguage is set, a translated phrase wins;
						// otherwise, or when that phrase is empty, the property value is used.
						// Names with no matching property, or with empty values, produce no phrase
						// element.
						if (!string.IsNullOrEmpty(attrList))
						{
							string[] projAttrs = attrList.Split(new char[] { ',' });
							foreach (string a in projAttrs)
							{
								string attrName = a.Trim();
								string phrase = string.Empty;
								if (IsMultiLanguage)
									phrase = Project.Language.GetProjectPhrase(langId, attrName);
								if (string.IsNullOrEmpty(phrase))
								{
									// Type.GetProperty matches names case-sensitively, so registry
									// entries must use the property's exact casing, while the
									// written id is lowercased.
									PropertyInfo pi = AGPVars.PROJ.GetType().GetProperty(attrName);
									if (pi != null)
										phrase = pi.GetValue(AGPVars.PROJ, null)?.ToString() ?? string.Empty;
								}
								if (!string.IsNullOrEmpty(phrase))
								{
									XmlElement xmlPhrase = xmldoc.CreateElement("phrase");
									xmlproject.AppendChild(xmlPhrase);
									xmlPhrase.SetAttribute("id", attrName.ToLowerInvariant());
									xmlPhrase.SetAttribute("value", phrase);
								}
							}
						}

						// menu phrases
						attrList = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageMenuAttributes");
						if (!string.IsNullOrEmpty(attrList))
						{
							string[] menuAttrs = attrList.Split(new char[] { ',' });
							// Menus are numbered from 1. A menu element is added for every menu
							// even when none of its attributes yields a phrase.
							for (int i = 1; i <= Project.MenuCount; i++)
							{
								AGPMenu mnu = Project.MenuItem(i);
								XmlElement xmlMenu = xmldoc.CreateElement("menu");
								xmlMenu.SetAttribute("id", mnu.MenuId.ToString());
								xmlproject.AppendChild(xmlMenu);
								foreach (string a in menuAttrs)
								{
									string attrName = a.Trim();
									string phrase = string.Empty;
									if (IsMultiLanguage)
										phrase = Project.Language.GetMenuPhrase(langId, mnu.MenuId.ToString(), attrName);
									if (string.IsNullOrEmpty(phrase))
									{
										PropertyInfo pi = mnu.GetType().GetProperty(attrName);
										if (pi != null)
											phrase = pi.GetValue(mnu, null)?.ToString() ?? string.Empty;
									}
									if (!string.IsNullOrEmpty(phrase))
									{
										XmlElement xmlPhrase = xmldoc.CreateElement("phrase");
										xmlMenu.AppendChild(xmlPhrase);
										xmlPhrase.SetAttribute("id", attrName.ToLowerInvariant());
										xmlPhrase.SetAttribute("value", phrase);
									}
								}
							}
						}

						// table, chart and field phrases
						attrList = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageTableAttributes");
						string fldAttrList = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageFieldAttributes");
						string chartAttrList = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "LanguageChartAttributes");
						// Chart and field phrases are produced only inside this block, so an empty
						// table attribute list also suppresses all chart and field phrases.
						if (!string.IsNullOrEmpty(attrList))
						{
							string[] tblAttrs = attrList.Split(new char[] { ',' });
							foreach (AGPTable tbl in Project.DB._Tables)
							{
								// Tables that are not loaded get no table element at all.
								if (!tbl.TblLoaded)
									continue;
								XmlElement xmlTable = xmldoc.CreateElement("table");
								xmlTable.SetAttribute("id", tbl.TblVar.ToLowerInvariant());
								xmlproject.AppendChild(xmlTable);
								foreach (string a in tblAttrs)
								{
									string attrName = a.Trim();
									string phrase = string.Empty;
									// The page-captions attribute is skipped, compared
									// case-insensitively, before any lookup is made.
									if (attrName.ToLowerInvariant() == "tblpagecaptions")
										continue;
									if (IsMultiLanguage)
										phrase = Project.Language.GetTablePhrase(langId, tbl.TblName, attrName);
									if (string.IsNullOrEmpty(phrase))
									{
										PropertyInfo pi = tbl.GetType().GetProperty(attrName);
										if (pi != null)
											phrase = pi.GetValue(tbl, null)?.ToString() ?? string.Empty;
									}
									if (!string.IsNullOrEmpty(phrase))
									{
										XmlElement xmlPhrase = xmldoc.CreateElement("phrase");
										xmlTable.AppendChild(xmlPhrase);
										xmlPhrase.SetAttribute("id", attrName.ToLowerInvariant());
										xmlPhrase.SetAttribute("value", phrase);
									}
								}
								if (!string.IsNullOrEmpty(chartAttrList))
								{
									string[] chartAttrs = chartAttrList.Split(new char[] { ',' });
									foreach (AGPChart cht in tbl._Charts)
									{
										XmlElement xmlChart = xmldoc.CreateElement("chart");
										xmlChart.SetAttribute("id", cht.ChartVar.ToLowerInvariant());
										xmlTable.AppendChild(xmlChart);
										foreach (string ca in chartAttrs)
										{
											string attrName = ca.Trim();
											string phrase = string.Empty;
											if (IsMultiLanguage)
												phrase = Project.Language.GetChartPhrase(langId, tbl.TblName, cht.ChartName, attrName);
											if (string.IsNullOrEmpty(phrase))
											{
												PropertyInfo pi = cht.GetType().GetProperty(attrName);
												if (pi != null)
													phrase = pi.GetValue(cht, null)?.ToString() ?? string.Empty;
											}
											if (!string.IsNullOrEmpty(phrase))
											{
												XmlElement xmlPhrase = xmldoc.CreateElement("phrase");
												xmlChart.AppendChild(xmlPhrase);
												xmlPhrase.SetAttribute("id", attrName.ToLowerInvariant());
												xmlPhrase.SetAttribute("value", phrase);
											}
										}
									}
								}
								if (!string.IsNullOrEmpty(fldAttrList))
								{
									string[] fldAttrs = fldAttrList.Split(new char[] { ',' });
									foreach (AGPField fld in tbl._Fields)
									{
										XmlElement xmlField = xmldoc.CreateElement("field");
										xmlField.SetAttribute("id", fld.FldParm.ToLowerInvariant());
										xmlTable.AppendChild(xmlField);
										foreach (string fa in fldAttrs)
										{
											string attrName = fa.Trim();
											string phrase = string.Empty;
											// FldTagValues holds pipe-separated "value,caption"
											// pairs, and each pair yields fldtagvalueN and
											// fldtagcaptionN phrases. For example, "Y,Yes|N,No"
											// gives fldtagvalue1, fldtagcaption1, fldtagvalue2 and
											// fldtagcaption2 with "Yes" and "No" as the default
											// captions.
											if (attrName.ToLowerInvariant() == "fldtagvalues")
											{
												if (!string.IsNullOrEmpty(fld.FldTagValues))
												{
													string[] tagValues = fld.FldTagValues.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
													for (int k = 0; k < tagValues.Length; k++)
													{
														string[] tagValue = tagValues[k].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
														// Entries with fewer than two parts are skipped, but
														// N follows the entry's position. So
														// "Y,Yes|bad|N,No" numbers its pairs 1 and 3.
														if (tagValue.Length < 2)
															continue;
														string phraseId = "FldTagValue" + Convert.ToString(k + 1);
														// The tag value phrase is written with no
														// translation lookup and no empty check. Only the
														// caption can come from a translation.
														phrase = AGPVars.doublequote(tagValue[0], 0);
														XmlElement xmlPhrase = xmldoc.CreateElement("phrase");
														xmlField.AppendChild(xmlPhrase);
														xmlPhrase.SetAttribute("id", phraseId.ToLowerInvariant());
														xmlPhrase.SetAttribute("value", phrase);
														phraseId = "FldTagCaption" + Convert.ToString(k + 1);
														phrase = string.Empty;
														if (IsMultiLanguage)
															phrase = Project.Language.GetFieldPhrase(langId, tbl.TblName, fld.FldName, phraseId);
														if (string.IsNullOrEmpty(phrase))
															phrase = AGPVars.doublequote(tagValue[1], 0);
														xmlPhrase = xmldoc.CreateElement("phrase");
														xmlField.AppendChild(xmlPhrase);
														xmlPhrase.SetAttribute("id", phraseId.ToLowerInvariant());
														xmlPhrase.SetAttribute("value", phrase);
													}
												}
											}
											else
											{
												if (IsMultiLanguage)
													phrase = Project.Language.GetFieldPhrase(langId, tbl.TblName, fld.FldName, attrName);
												if (string.IsNullOrEmpty(phrase))
												{
													PropertyInfo pi = fld.GetType().GetProperty(attrName);
													if (pi != null)
														phrase = pi.GetValue(fld, null)?.ToString() ?? string.Empty;
												}
												if (!string.IsNullOrEmpty(phrase))
												{
													XmlElement xmlPhrase = xmldoc.CreateElement("phrase");
													xmlField.AppendChild(xmlPhrase);
													xmlPhrase.SetAttribute("id", attrName.ToLowerInvariant());
													xmlPhrase.SetAttribute("value", phrase);
												}
											}
										}
									}
								}
							}
						}

						// The JSON path writes the file through SaveLangToJson, and the XML path
						// saves the modified document as is.
						if (UseJson)
						{
							SaveLangToJson(destDSN, xmldoc);
						}
						else
						{
							xmldoc.Save(destDSN);
						}
						// Progress advances only after a successful save.
						UpdateProgress();
					}
					catch (Exception e)
					{
						// Any load, lookup or save error is reported to the status window, and the
						// method returns false.
						AGPVars.STATUS.SendMessage("Create language file " + outfile + " failed: " + e.Message + "\r\n", true);
						return false;
					}
				}
				// This is true when the file was generated and false when the control list had the
				// item deselected.
				return checkFileGen;
			}
		}

		/// <summary>
		/// Collects JSON fragments in a list and joins them into one write at the end. Nothing is
		/// written unless the root element is named ew-language. Exceptions are stored in
		/// Project.ProjErr instead of being thrown, so callers such as CreateLangFile see no
		/// failure unless they check ProjErr.
		/// </summary>
		void SaveLangToJson(string langFile, XmlDocument xmldoc)
		{
			try
			{
				List<string> LangStream = new List<string>();
				string item_id;
				string cur_value;
				int jj;
				string node_name;
				XmlElement el = xmldoc.DocumentElement;
				if (el.Name.ToLowerInvariant() == "ew-language")
				{
					LangStream.Add("{ ");
					// The root element's attributes become the object's opening key/value pairs.
					// isRoot is false here, so their names are not prefixed.
					SaveLangNodeToJson(ref LangStream, el, false);
					XmlNodeList nl;
					XmlNodeList fieldNodes;
					nl = el.SelectNodes("global/phrase");
					// j counts the entries emitted so far, so a separating comma goes only between
					// entries; phrases with an empty id or value are skipped without affecting it.
					int j = 0;
					LangStream.Add(", \"phrases\": {");
					foreach (XmlNode n in nl)
					{
						string s = LangPhraseToJson(n);
						if (!string.IsNullOrEmpty(s))
						{
							if (j > 0)
								LangStream.Add(", ");
							j++;
							LangStream.Add(s);
						}
					}
					LangStream.Add("},\r\n");
					// Only direct phrase children of project are read here. Menu, table and field
					// phrases are handled below.
					nl = el.SelectNodes("project/phrase");
					LangStream.Add("\"projectPhrases\": {");
					j = 0;
					foreach (XmlNode n in nl)
					{
						string s = LangPhraseToJson(n);
						if (!string.IsNullOrEmpty(s))
						{
							if (j > 0)
								LangStream.Add(", ");
							j++;
							LangStream.Add(s);
						}
					}
					LangStream.Add("},\r\n");
					nl = el.SelectNodes("project/menu");
					LangStream.Add("\"menuPhrases\": {");
					j = 0;
					// Each menu contributes only its first phrase child, keyed by the menu id. For
					// example, menu 5 whose first phrase value is "Home" becomes "5": "Home".
					foreach (XmlNode n in nl)
					{
						item_id = common.GetNodeAtt(n, "id");
						XmlNode phrase = n.SelectSingleNode("phrase");
						if (phrase != null)
						{
							cur_value = common.GetNodeAtt(phrase, "value");
							if (!string.IsNullOrEmpty(item_id) && !string.IsNullOrEmpty(cur_value))
							{
								if (j > 0)
									LangStream.Add(", ");
								j++;
								LangStream.Add("\"" + AGPVars.JsEncode2(item_id) + "\": \"" + AGPVars.JsEncode2(cur_value) + "\"");
							}
						}
					}
					LangStream.Add("},\r\n");
					nl = el.SelectNodes("project/table");
					LangStream.Add("\"tables\": {");
					j = 0;
					// Here j is incremented for every table, not only for tables with content.
					// With three tables, j reaches 1, 2 and 3, so the comma is written after the
					// first two only.
					foreach (XmlNode n in nl)
					{
						item_id = common.GetNodeAtt(n, "id");
						j++;
						LangStream.Add("\"" + AGPVars.JsEncode2(item_id) + "\": {");
						// The table caption is the value of the table's first phrase child,
						// whatever that phrase's id is.
						XmlNode phrase = n.SelectSingleNode("phrase");
						if (phrase != null)
						{
							cur_value = common.GetNodeAtt(phrase, "value");
							if (!string.IsNullOrEmpty(cur_value))
								LangStream.Add("\"caption\": \"" + AGPVars.JsEncode2(cur_value) + "\", ");
						}
						LangStream.Add("\"fields\": {");
						fieldNodes = n.SelectNodes("field");
						jj = 0;
						foreach (XmlNode fieldNode in fieldNodes)
						{
							string field_id = common.GetNodeAtt(fieldNode, "id");
							XmlNodeList phraseNodes = fieldNode.SelectNodes("phrase");
							string fld_str = string.Empty;
							foreach (XmlNode fieldPhrase in phraseNodes)
							{
								item_id = common.GetNodeAtt(fieldPhrase, "id");
								cur_value = common.GetNodeAtt(fieldPhrase, "value");
								node_name = string.Empty;
								// Only five field phrase ids are kept, renamed to JSON keys. For
								// example, fldcaption becomes caption and fldtaglnkdisp2 becomes
								// linkdisplay2; every other phrase, including the tag values, is
								// dropped.
								if (!string.IsNullOrEmpty(item_id) && !string.IsNullOrEmpty(cur_value))
								{
									if (item_id.ToLowerInvariant() == "fldcaption")
									{
										node_name = "caption";
									}
									else if (item_id.ToLowerInvariant() == "fldtaglnkdisplay")
									{
										node_name = "linkdisplay1";
									}
									else if (item_id.ToLowerInvariant() == "fldtaglnkdisp2")
									{
										node_name = "linkdisplay2";
									}
									else if (item_id.ToLowerInvariant() == "fldtaglnkdisp3")
									{
										node_name = "linkdisplay3";
									}
									else if (item_id.ToLowerInvariant() == "fldtaglnkdisp4")
									{
										node_name = "linkdisplay4";
									}
									else
									{
										node_name = string.Empty;
									}
									if (!string.IsNullOrEmpty(node_name))
									{
										if (!string.IsNullOrEmpty(fld_str))
											fld_str = fld_str + ", ";
										fld_str = fld_str + "\"" + node_name + "\": \"" + AGPVars.JsEncode2(cur_value) + "\"";
									}
								}
							}
							// A field with no kept phrases is left out of the fields object
							// entirely.
							if (!string.IsNullOrEmpty(fld_str))
							{
								if (jj > 0)
									LangStream.Add(", ");
								jj++;
								LangStream.Add("\"" + AGPVars.JsEncode2(field_id) + "\": {" + fld_str + "}");
							}
						}
						LangStream.Add("}");
						LangStream.Add("}" + (j < nl.Count ? "," : string.Empty) + "\r\n");
					}
					// These close the tables object and the root object.
					LangStream.Add("}\r\n");
					LangStream.Add("}\r\n");
					// UTF8Encoding(true) writes a byte-order mark, and append is false, so any
					// existing file is replaced.
					using (StreamWriter sw = new StreamWriter(langFile, false, new UTF8Encoding(true)))
					{
						sw.Write(string.Join(string.Empty, LangStream.ToArray()));
					}
				}
			}
			catch (Exception e)
			{
				Project.ProjErr = e.Message;
			}
		}

		/// <summary>
		/// Writes every attribute of the node as a key/value fragment. It counts the attributes so
		/// that only the last one is written without a trailing comma. isRoot is passed through so
		/// names can receive the double-underscore prefix.
		/// </summary>
		void SaveLangNodeToJson(ref List<string> objStream, XmlNode node,  bool isRoot = false)
		{
			int c = node.Attributes.Count;
			int j = 0;
			foreach (XmlAttribute attr in node.Attributes)
			{
				j++;
				bool isLast = j == c;
				SaveAttributeToJson(ref objStream, attr, isLast, false, isRoot);
			}
		}

		/// <summary>
		/// Values that are exactly "true" or "false", case-sensitive, are emitted as unquoted JSON
		/// booleans, and everything else is JS-encoded and quoted. For example, rtl="false" becomes
		/// "rtl":false and id="en" becomes "id":"en", each followed by a comma unless isLast is
		/// set. valueOnly drops the key.
		/// </summary>
		void SaveAttributeToJson(ref List<string> objStream, XmlAttribute attr, bool isLast, bool valueOnly, bool isRoot = false)
		{
			string val = attr.Value;
			if (val == "true" || val == "false")
			{
			}
			else
			{
				val = "\"" + AGPVars.JsEncode2(val) + "\"";
			}
			if (valueOnly)
			{
				objStream.Add(val + (isLast ? "" : ","));
				return;
			}
			string key = attr.Name;
			if (isRoot)
				key = "__" + key;
			objStream.Add("\"" + AGPVars.JsEncode2(key) + "\":" + val + (isLast ? "" : ","));
		}

		/// <summary>
		/// Returns an "id": "value" pair, or an empty string when either attribute is empty, which
		/// callers use to skip the phrase.
		/// </summary>
		string LangPhraseToJson(XmlNode node)
		{
			string id = common.GetNodeAtt(node, "id");
			string val = common.GetNodeAtt(node, "value");
			if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(val))
				return "\"" + AGPVars.JsEncode2(id) + "\": \"" + AGPVars.JsEncode2(val) + "\"";
			else
				return string.Empty;
		}

		bool CopyLocaleFile(string locale, bool testrun)
		{
			if (string.IsNullOrEmpty(locale))
				return false;
			string localeFolder = common.LoadRegDefault("LocaleFolder");
            string locfile = locale + ".json";
			string infile = common.ProperFolderName(localeFolder) + locfile;
			if (!File.Exists(infile))
				return false;
            string outfolder = GetFolderByID("_locale");
			string destDSN = OutDSN(outfolder, locfile, testrun);
			string ItemId = "@@locale_" + locale;
			string ItemRemark = "Copy locale file";
			string ItemMsg = "Copying locale file " + locfile + "...";
			if (testrun)
			{
				Project.ControlList.Add(ItemId, locfile, JobType: true, Remark: ItemRemark);
				Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
				return true;
            }
            else
			{
				bool checkFileGen = true;
				if (Project.ControlList.ItemExist(ItemId))
					checkFileGen = Project.ControlList.Item(ItemId).ItemGen;
				if (checkFileGen)
				{
					AGPVars.STATUS.SendMessage(ItemMsg + "\r\n", false);
					// The copy overwrites any existing destination. Unlike CopyFileToDest, this
					// path does not advance progress.
					File.Copy(infile, destDSN, true);
				}
				return true;
            }
		}

		/// <summary>
		/// Replaces each {name} placeholder with the folder that GetFolderByID returns for the
		/// trimmed name. For example, "{images}/a.png" becomes that folder followed by "/a.png".
		/// Replace swaps every occurrence of the matched text, braces included.
		/// </summary>
		string ConvertImageUrl(string url)
		{
			string url_str = url;
			if (!string.IsNullOrEmpty(url))
			{
				string pattern = "{([^}]*)}";
				foreach (Match subMatch in Regex.Matches(url, pattern))
				{
					string folder = subMatch.Groups[1].Value.Trim();
					folder = GetFolderByID(folder);
					url_str = url_str.Replace(subMatch.Groups[0].Value, folder);
				}
			}
			return url_str;
		}

		/// <summary>
		/// Keeps the source file name at the destination. Returns true only when the file was
		/// copied, or registered in a test run; it returns false for an empty or missing source or
		/// a deselected item.
		/// </summary>
		bool CopyFileToDest(string ItemId, string ItemMsg, string ItemRemark, string infile, string outfolder, bool testrun)
		{
			bool copyfile = false;
			if (!string.IsNullOrEmpty(infile))
			{
				if (File.Exists(infile))
				{
					string filename = common.GetFileName(infile);
					string destDSN = OutDSN(outfolder, filename, testrun);
					if (testrun)
					{
						Project.ControlList.Add(ItemId, filename, JobType: true, Remark: ItemRemark);
						Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
						copyfile = true;
					}
					else
					{
						copyfile = true;
						if (Project.ControlList.ItemExist(ItemId))
							copyfile = Project.ControlList.Item(ItemId).ItemGen;
						if (copyfile)
						{
							AGPVars.STATUS.SendMessage(ItemMsg + "\r\n", false);
							File.Copy(infile, destDSN, true);
							UpdateProgress();
						}
					}
				}
			}
			return copyfile;
		}

		/// <summary>
		/// Tries every project control against the table. GenTableUnit decides whether the control
		/// applies, and the table's own control list can veto it through ItemGen. The returned
		/// count rises only in test runs, for outputs that OutputFile accepts; a real run counts
		/// queued files in gen_file_count instead.
		/// </summary>
		int GenTableScript(AGPTable Tbl, bool testrun)
		{
			int rFileCount = 0;
			for (int j = 1; j <= Project.ControlCount; j++)
			{
				AGPControl Cnl = Project.ControlItem(j);
				bool genFile = GenTableUnit(Tbl, Cnl.CtrlID, Cnl.CtrlType, Cnl.CtrlCond);
				if (genFile)
				{
					// The skip flag is reset before each control so that a value read for a
					// previous table does not carry over.
					Cnl.CtrlSkipHeaderFooter = false;
					string gen_id = CtrlItemId(Cnl);
					if (Tbl.ControlList.ItemExist(gen_id))
					{
						genFile = Tbl.ControlList.Item(gen_id).ItemGen;
						Cnl.CtrlSkipHeaderFooter = Tbl.ControlList.Item(Cnl.CtrlID).ItemSkipHeaderFooter;
					}
				}
				if (genFile)
				{
					string outfolder_id = Cnl.CtrlOFolderID;
					string outfolder_str = Cnl.CtrlOFolder;
					if (testrun)
					{
						string destFileName = GetFileNameByCtrl(Cnl, Tbl.TblVar, string.Empty);
						string destFolder = GetFolder(outfolder_id, outfolder_str);
						string destDSN = OutDSN(destFolder, destFileName, testrun);
						if (OutputFile(destDSN, Overwrite: true, prompt: true, testrun))
							rFileCount++;
					}
					else
					{
						string destFileName = GetFileNameByCtrl(Cnl, Tbl.TblVar, string.Empty);
						string listGenTemp = GetTmpFileName(Cnl);
						// An earlier recorded error or a user cancel stops the loop. Calls already
						// queued stay in objNodeJsScript.
						if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())
							return rFileCount;
						AGPVars.STATUS.SendMessage("Preparing generation for file " + destFileName + "...\r\n", false);
						string destFolder = GetFolder(outfolder_id, outfolder_str);
						string destDSN = OutDSN(destFolder, destFileName, testrun);
						WriteGenLog(destDSN);
						string fn_template = common.GetFileNameWithoutExtension(listGenTemp);
						string currFileName = common.GetFileName(destDSN);
						// The template name is inserted unquoted, so the script reads it as an
						// identifier, while the paths, control id and table name are quoted
						// strings. The chart and field arguments are null here.
						objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(destDSN) + "', '" + AGPVars.JsEncode(currFileName) + "', " + fn_template + ", '"+
							AGPVars.JsEncode(Cnl.CtrlID) + "', '"+ AGPVars.JsEncode(Tbl.TblName) + "', null, null, " + (Cnl.CtrlSkipHeaderFooter ? "true" : "false") + ");\r\n");
						gen_file_count++;
						// The destination is stored on the table's control item for later use.
						if (Tbl.ControlList.ItemExist(Cnl.CtrlID))
							Tbl.ControlList.Item(Cnl.CtrlID).ItemDest = destDSN;
						// An error raised during this step is prefixed with the product, table and
						// control, and generation for the table stops.
						if (!string.IsNullOrEmpty(Project.ProjErr))
						{
							Project.ProjErr = AGPVars.ProductDispName + ": Generate Table " + Tbl.TblName + " " + Cnl.CtrlID + " page error\r\n" + Project.ProjErr;
							return rFileCount;
						}
					}
				}
			}
			return rFileCount;
		}

		/// <summary>
		/// Runs only for charts with ShowChart set, using the current table's name and variable.
		/// Only controls of type chart whose condition passes are used, and the chart's own control
		/// list can deselect each one. The chart name is passed as the sixth script argument.
		/// </summary>
		int GenChartScript(AGPChart Cht, bool testrun)
		{
			int rFileCount = 0;
			bool showChart = Cht.ShowChart;
			if (showChart)
			{
				string tblName = Project.DB.CurrentTableItem.TblName;
				string tblId = Project.DB.CurrentTableItem.TblVar;
				for (int j = 1; j <= Project.ControlCount; j++)
				{
					AGPControl Cnl = Project.ControlItem(j);
					if (Cnl.CtrlType == "chart")
					{
						if (CheckCond(Cnl.CtrlCond, null))
						{
							bool checkFileGen = true;
							if (Cht.ControlList.ItemExist(Cnl.CtrlID))
								checkFileGen = Cht.ControlList.Item(Cnl.CtrlID).ItemGen;
							if (checkFileGen)
							{
								if (testrun)
								{
									string destFileName = GetFileNameByCtrl(Cnl, tblId, Cht.ChartVar);
									string destFolder = GetFolder(Cnl.CtrlOFolderID, Cnl.CtrlOFolder);
									string destDSN = OutDSN(destFolder, destFileName, testrun);
									if (OutputFile(destDSN, Overwrite: true, prompt: true, testrun))
										rFileCount++;
								}
								else
								{
									string destFileName = GetFileNameByCtrl(Cnl, tblId, Cht.ChartVar);
									AGPVars.STATUS.SendMessage("Preparing generation for file " + destFileName + "...\r\n", false);
									string listGenTemp = GetTmpFileName(Cnl);
									string destFolder = GetFolder(Cnl.CtrlOFolderID, Cnl.CtrlOFolder);
									string destDSN = OutDSN(destFolder, destFileName, testrun);
									WriteGenLog(destDSN);
									string fn_template = common.GetFileNameWithoutExtension(listGenTemp);
									string currFileName = common.GetFileName(destDSN);
									objNodeJsScript.Add("generateFile('" +
										AGPVars.JsEncode(destDSN) + "', '" +
										AGPVars.JsEncode(currFileName) + "', " +
										fn_template + ", '" +
										AGPVars.JsEncode(Cnl.CtrlID) + "', '" +
										AGPVars.JsEncode(tblName) + "', '" +
										AGPVars.JsEncode(Cht.ChartName) + "', null, " + (Cnl.CtrlSkipHeaderFooter ? "true" : "false") + ");\r\n");
									gen_file_count++;
								}
							}
						}
					}
				}
			}
			return rFileCount;
		}

		/// <summary>
		/// A field qualifies only when FldGenerate is set and at least one item in the current
		/// table's control list has ItemGen; the scan stops at the first such item. Only controls
		/// of type field whose condition passes are used. The field name is passed as the seventh
		/// argument, and no skip-header flag is passed.
		/// </summary>
		int GenFieldScript(AGPField Fld, bool testrun)
		{
			int rFileCount = 0;
			bool showField = Fld.FldGenerate;
			if (showField)
			{
				showField = false;
				for (int j = 1; j <= Project.DB.CurrentTableItem.ControlList.Count(); j++)
				{
					AGControlItem cl = Project.DB.CurrentTableItem.ControlList.Item(j);
					if (cl.ItemGen)
					{
						showField = true;
						break;
					}
				}
			}
			if (showField)
			{
				string tblName = Project.DB.CurrentTableItem.TblName;
				string tblId = Project.DB.CurrentTableItem.TblVar;
				for (int j = 1; j <= Project.ControlCount; j++)
				{
					AGPControl Cnl = Project.ControlItem(j);
					if (Cnl.CtrlType == "field")
					{
						if (CheckCond(Cnl.CtrlCond, null))
						{
							if (testrun)
							{
								string destFileName = GetFileNameByCtrl(Cnl, tblId, Fld.FldParm);
								string destFolder = GetFolder(Cnl.CtrlOFolderID, Cnl.CtrlOFolder);
								string destDSN = OutDSN(destFolder, destFileName, testrun);
								if (OutputFile(destDSN, Overwrite: true, prompt: true, testrun))
									rFileCount++;
							}
							else
							{
								string destFileName = GetFileNameByCtrl(Cnl, tblId, Fld.FldParm);
								AGPVars.STATUS.SendMessage("Preparing generation for file " + destFileName + "...\r\n", false);
								string listGenTemp = GetTmpFileName(Cnl);
								string destFolder = GetFolder(Cnl.CtrlOFolderID, Cnl.CtrlOFolder);
								string destDSN = OutDSN(destFolder, destFileName, testrun);
								WriteGenLog(destDSN);
								string fn_template = common.GetFileNameWithoutExtension(listGenTemp);
								string currFileName = common.GetFileName(destDSN);
								objNodeJsScript.Add("generateFile('" +
									AGPVars.JsEncode(destDSN) + "', '" +
									AGPVars.JsEncode(currFileName) + "', " +
									fn_template + ", '" +
									AGPVars.JsEncode(Cnl.CtrlID) + "', '" +
									AGPVars.JsEncode(tblName) + "', null, '" +
									AGPVars.JsEncode(Fld.FldName) + "');\r\n");
								gen_file_count++;
							}
						}
					}
				}
			}
			return rFileCount;
		}

		/// <summary>
		/// Appends the destination path to the product-named log in the project destination folder
		/// unless the log already holds that path. The comparison is case-insensitive over whole
		/// lines. The log is read in full on every call.
		/// </summary>
		void WriteGenLog(string fn)
		{
			string logfile = common.ProperFolderName(Project.Destination) + AGPVars.ProductName + ".log";
			bool fileExist = File.Exists(logfile);
			if (fileExist)
			{
				string[] lines = File.ReadAllLines(logfile);
				foreach(string line in lines)
				{
					if (line.ToLowerInvariant() == fn.ToLowerInvariant())
						return;
				}
			}
			using (StreamWriter w = new StreamWriter(logfile, true))
			{
				w.WriteLine(fn);
			}
		}

		void SyncLookup()
		{
			if (SyncList.Count == 0)
				return;
        }

		/// <summary>
		/// Writes a report of SyncList sorted by table name and then field name. The timestamp is
		/// zero-padded, and the file name keeps only its digits in year, month, day, hour, minute
		/// and second order. Project.SyncLog is set to the path only when the list was non-empty,
		/// although the header lines are written either way.
		/// </summary>
		void WriteSyncLog()
		{
			string timestr = DateTime.Now.Year + "-" + common.ZeroPad(DateTime.Now.Month, 2) + "-" + common.ZeroPad(DateTime.Now.Day, 2) + " " + common.ZeroPad(DateTime.Now.Hour, 2) + ":" + common.ZeroPad(DateTime.Now.Minute, 2) + ":" + common.ZeroPad(DateTime.Now.Second, 2);
			string logfile = AGPVars.ReportFolder + @"\" + Project.ProjVar + "_" + timestr.Replace("-", "").Replace(":", "").Replace(" ", "") + ".log";
			List<AGSyncItem> SyncListSorted = SyncList.OrderBy(s => s.ItemTableName).ThenBy(s => s.ItemFieldName).ToList();
			// FileMode.CreateNew makes File.Open throw when a log with the same second-resolution
			// name already exists.
			using (StreamWriter w = new StreamWriter(File.Open(logfile, FileMode.CreateNew), System.Text.Encoding.UTF8))
			{
				string line = "# Software: " + AGPVars.ProductDispName;
				w.WriteLine(line);
				line = "# Version: " + AGPVars.ProductFullMetaVersion;
				w.WriteLine(line);
				line = "# Date: " + timestr;
				w.WriteLine(line);
				string lastTableName = string.Empty;
				for (int j = 0; j < SyncListSorted.Count; j++)
				{
					AGSyncItem item = SyncListSorted.ElementAt(j);
					string jobflag = string.Empty;
					string joborg = string.Empty;
					// Action codes A, C and D map to fixed seven-character labels, and any other
					// code is shown as asterisks.
					switch (item.ItemAction)
					{
						case "A":
							jobflag = "ADDED  ";
							break;
						case "C":
							jobflag = "CHANGED";
							break;
						case "D":
							jobflag = "DELETED";
							break;
						default:
							jobflag = "*******";
							break;
					}
					switch (item.ItemType.ToLowerInvariant())
					{
						case "field":
							joborg = item.ItemTableName + "->" + item.ItemFieldName;
							break;
						default:
							joborg = item.ItemTableName;
							break;
					}
					line = jobflag + " : (" + item.ItemType + ") " + joborg;
					// Only changed items carry their message after the entry.
					if (item.ItemAction == "C")
						line += " - " + item.ItemMessage;
					// A heading block is written each time the table name changes. This groups
					// entries per table only because the list was sorted by table first.
					if (lastTableName != item.ItemTableName)
					{
						lastTableName = item.ItemTableName;
						w.WriteLine(string.Empty);
						w.WriteLine("#");
						w.WriteLine("#" + lastTableName);
						w.WriteLine("#");
					}
					w.WriteLine(line);
				}
			}
			if (SyncList.Count > 0)
				Project.SyncLog = logfile;
			else
				Project.SyncLog = string.Empty;
		}

	}
}
