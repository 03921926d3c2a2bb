	/*
	 * Implements four PDF bookmark checks run as workflow actions: finding bookmarks by link type
	 * or destination, filtering them by action type, comparing bookmark totals with a threshold,
	 * and checking that long documents have bookmarks. Each per-file action first reuses the
	 * bookmark list cached in _listBookmarks under the file path. If there is no cached list, it
	 * opens the PDF itself (closing it afterwards) or takes a shared PDFEx passed in modParams
	 * under P_PDFEX (left open), then builds the list with pdfium_ProcessBookmarks and caches it.
	 * Results reach the workflow as findings and variables, with matched bookmarks collected into
	 * an XML document.
	 */
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using Common.Logging;
	using System.Text.RegularExpressions;
	using System.Xml;
	using AutomatorGlobals = ZALVAVIA.Automator.Globals;
	using System.Windows;
	using ZALVAVIA.Automator.Globals;
	using ZALVAVIA.Automator.Models;
	using System.Text.RegularExpressions;

	using Patagames.Pdf;
	using Patagames.Pdf.Net;
	using Patagames.Pdf.Net.Exceptions;
	using System.Windows;
	using System.Windows.Interop;

	// ReSharper disable once CheckNamespace
	namespace ZALVAVIA.Automator
	{
		public partial class WorkflowExtension_PDFIUM
		{
		    // ACTION METHODS

			#region BOOKMARKS
			[Export("MethodExport")]
			[WorkflowExtensionExport(Id = "{4D622531-1FDD-472B-BDED-2C8C4BF663E0}",
				Category = "PDFIUM",
				Subject = "Bookmarks",
				Check = "Find Bookmarks",
				Parameters = "pdf,ignore_file_list,type_list,threshold,weblink_pattern,show_ignored,invalid_link_syntax" +
							 ",save_count_to,destination_pattern,hide_findings,save_result_to,save_matching_count_to" +
							 ",save_success_to,save_error_to,process_multi_actions",
							 LicKey = "PDF")]
			public void pdfium_FindBookmarks(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
			{

				// Finds which implementation of the activity holds the parameters; every later
				// lookup reads from that implementation's ActionParameters.
				var iParams = Extension.GetActionParamsIndex(activity, modParams);
				var pars = activity.Implementations[iParams].ActionParameters;
				string file = Extension.GetParamResolved(P_PDF, pars, modParams, showStrParamNotes: false);
				string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, pars, modParams);
				string linkTypeList = Extension.GetParamResolved(P_TYPE_LIST, pars, modParams, showStrParamNotes: false);
				bool showIgnored = AutomatorGlobals.Misc.BoolFromString(Extension.GetParam("show_ignored", pars, modParams, "false"));
                bool processMultiActions = AutomatorGlobals.Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", pars, modParams, showStrParamNotes: false, defaultValueString: "false"));
				// An empty resolved value falls back to 30000 as well, so an unset or blank
				// threshold both end up as "30000".
				string threshold = Extension.GetParamResolved(P_THRESHOLD, pars, modParams, showStrParamNotes: false, defaultValueString: "30000");
				if (string.IsNullOrEmpty(threshold)) threshold = "30000";
				string countVar = Extension.GetParamResolved("save_count_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string matchCountVar = Extension.GetParamResolved("save_matching_count_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				// When invalid_link_syntax is set, type-based matching is switched off further
				// down, and only raw destinations matching this regex are reported.
				string alert_if_invalid_link = Extension.GetParamResolved("invalid_link_syntax", pars, modParams, showStrParamNotes: true, defaultValueString: "");

				string weblink = "";
				// Fallback order for the web-link regex is the parameter, then the stored
				// r_weblink_pattern variable, then the built-in pattern for http, https, file and
				// mail-style targets.
				weblink = Extension.GetParamResolved("weblink_pattern", pars, modParams, showStrParamNotes: true, defaultValueString: weblink);
				if (string.IsNullOrEmpty(weblink)) weblink = Extension.GetVariable("r_weblink_pattern", @"^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://");
				string destination_pattern = Extension.GetParamResolved("destination_pattern", pars, modParams, showStrParamNotes: true, defaultValueString: "");
				bool hideFindings = AutomatorGlobals.Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, showStrParamNotes: false, defaultValueString: "false"));

				string resultVar = Extension.GetParamResolved("save_result_to", pars, modParams, showStrParamNotes: false, defaultValueString: "").Trim();
				string success_tag = Extension.GetParamResolved("save_success_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string error_tag = Extension.GetParamResolved("save_error_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string casesensitive = Extension.GetParamResolved("case_sensitive", pars, modParams, showStrParamNotes: false, defaultValueString: "");

				// Cleared first so that every early return below leaves the result variable empty
				// rather than holding an earlier run's value.
				if (!string.IsNullOrEmpty(resultVar))
				{
					Extension.SetVariable(resultVar, "");
				}

				// Storing the pattern under ThisLock makes it the fallback that later runs read at
				// the start of this method.
				lock (ThisLock)
				{
					Extension.SetVariable<string>("r_weblink_pattern", weblink);
				}

				// Ignored files and any path not ending in ".pdf" (case-insensitive) end the
				// action with no finding.
				if ((pdfium_IgnoreThisDocument(activity, iParams, true, file, ignoreFileList, showIgnored)) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

				LinkType iAcceptLinkTypes = LinkType.notset;
				LinkType iRejectLinkTypes = LinkType.notset;
			    LinkType iRequireLinkTypes = LinkType.notset;
				// The literal type list "excessiveusage" turns this into counting mode: no
				// per-bookmark matching, only the threshold report further down.
				bool noProcess = linkTypeList.Equals("excessiveusage");
				List<LinkInfo> hl;
				PDFEx PdfLnkDoc;
				bool bClosePDFDocument;
				XmlDocument result;
				// Each comma-separated entry is an enum name. A plain name or "+name" joins the
				// accept set, "+name" also joins the require set, and "-name" joins the reject
				// set. For example, "+destproblem" must be present and "-destproblem" must be
				// absent. Enum.Parse throws on any name that is not a LinkType member.
				if (!noProcess && !string.IsNullOrEmpty(linkTypeList) && !linkTypeList.Equals("*"))
				{
					string[] types2 = linkTypeList.Split(',');
					foreach (string type2 in types2)
					{
						if (!type2.StartsWith("-"))
						{
							if (type2.StartsWith("+"))
								iAcceptLinkTypes |= (LinkType)Enum.Parse(typeof(LinkType), type2.Substring(1));
							else
								iAcceptLinkTypes |= (LinkType)Enum.Parse(typeof(LinkType), type2);
						}
						if (type2.StartsWith("+"))
							iRequireLinkTypes |= (LinkType)Enum.Parse(typeof(LinkType), type2.Substring(1));
						if (type2.StartsWith("-"))
							iRejectLinkTypes |= (LinkType)Enum.Parse(typeof(LinkType), type2.Substring(1));
					}
				}

				// Test runs stop after the parameters are parsed, before any document is opened.
				if (activity.IsTest) { return; }
				
				PdfLnkDoc = null;
				bClosePDFDocument = false;
				// A cached list is reused as is; PdfLnkDoc stays null here, which the destination
				// check below relies on.
				if (_listBookmarks.ContainsKey(file))
				{
					hl = _listBookmarks[file];
				}
				else
				{
					hl = new List<LinkInfo>();

					// Without a shared PDFEx the document is loaded here, and bClosePDFDocument
					// records that this method owns it and must close it.
					if (modParams == null || !modParams.ContainsKey(P_PDFEX))
					{
						PdfLnkDoc = this.pdfium_TryLoadPDF(file, modParams, true, false, null);
						bClosePDFDocument = true;

					}
					else
					{
						PdfLnkDoc = (PDFEx)modParams[P_PDFEX].Value;
					}

					// Both failure paths report through HandleError and, when an error variable is
					// named, store a fixed message in it.
					if ((PdfLnkDoc.PdfiumDoc == null))
					{

						Extension.HandleError(activity, iParams, success_tag, error_tag, !hideFindings, "Document could not be opened: " + file);
						if (!string.IsNullOrEmpty(error_tag)) Extension.SetVariable(error_tag, "Could not open document");
						return;
					}

					// The last two arguments start the walk at depth 0 with a running record
					// counter of 0; hl is filled in place.
					int record = 0;
					this.pdfium_ProcessBookmarks(file, PdfLnkDoc, noProcess, ref hl, 0, ref record, processMultiActions, "", casesensitive);

					// The file is registered in the cache before its entries are added one by one.
					AddFileToCachedBookmarkList(file);
					foreach (LinkInfo i2 in hl)
					{
						UpdateCachedBookmarkList(file, i2);
					}
				}

				// This uses substring tests, so "destproblem" anywhere in the list enables the
				// check, and "-destproblem" anywhere disables it.
				if (linkTypeList.Contains("destproblem") && !linkTypeList.Contains("-destproblem"))
				{
				    Logger.Info(handler => handler("PDFIUM bookmark destproblem check begin: {0}", file));

				    // When the list came from the cache no document was opened yet, but testing
				    // destinations needs one, so it is loaded the same way as above.
				    if (PdfLnkDoc == null)
				    {
				        bClosePDFDocument = false;
				        if (modParams == null || !modParams.ContainsKey(P_PDFEX))
				        {
				            PdfLnkDoc = this.pdfium_TryLoadPDF(file, modParams, true, false, null);
				            bClosePDFDocument = true;
				        }
				        else
				        {
				            PdfLnkDoc = (PDFEx)modParams[P_PDFEX].Value;
				        }
				    }

				    if ((PdfLnkDoc.PdfiumDoc == null))
				    {
				        Extension.HandleError(activity, iParams, success_tag, error_tag, !hideFindings, "Document could not be opened: " + file);
				        if (!string.IsNullOrEmpty(error_tag)) Extension.SetVariable(error_tag, "Could not open document");
				        return;
				    }

				    // A copy is sorted so that hl keeps its order; the copy holds the same
				    // LinkInfo objects, so flags set below still reach hl and the cache.
				    var allLinks = new List<LinkInfo>();
				    foreach (var i2 in hl)
				        allLinks.Add(i2);
				    // Sorting before the check is on unless the variable
				    // r_bool_sort_links_before_destination_check is set to false.
				    if (Extension.GetVariable("r_bool_sort_links_before_destination_check", true))
				    {
				        allLinks.Sort(Sort_LinkInfo);
				    }

				    foreach (LinkInfo i2 in allLinks)
				    {
				        if (!this.pdfium_TestLinkDestination(file, i2, PdfLnkDoc, true))
				        {
				            // The flag is ORed in, so later accept, require and reject tests treat
				            // failed destinations as having LinkType.destproblem.
				            i2.LinkType |= LinkType.destproblem;
				        }
				    }

				    pdfium_RemoveCacheForThread();
				    Logger.Info(handler => handler("bookmark destproblem check end: {0}", file));
				}

				// The result XML always gets a root element, so an empty match set still yields
				// "<root/>"-style content.
				result = new XmlDocument();
				result.AppendChild(AutomatorGlobals.XmlHelper.Child(result, "root"));

				try
				{
					// The document is closed before matching, which uses only hl; any exception
					// from Close is swallowed.
					if (bClosePDFDocument)
						PdfLnkDoc.Close(modParams);
				}
				catch { }

				// count target threshold
				int link_count = 0;
				// Counts bookmarks, not entries: the count goes up only when the ID changes from
				// the previous entry, so IDs 1,1,2,3,3 give 3. Equal IDs are merged only when they
				// are adjacent.
				int hl_ID = -1;
				foreach (LinkInfo l in hl)
				{
					if (l.ID != hl_ID) link_count++;
					hl_ID = l.ID;
				}

				int matchCount = 0;
				if (!noProcess)
				{
					// showProgress1 resets every 100 entries to trigger a progress report;
					// showProgress2 keeps the running entry count shown in it.
					int showProgress1 = 0;
					int showProgress2 = 0;
					List<int> matchIDs = new List<int>();
					List<int> matchIDs2 = new List<int>();
					foreach (LinkInfo l in hl)
					{
						showProgress1++;
						showProgress2++;
						if (showProgress1 == 100)
						{
							showProgress1 = 0;
							activity.ReportProgress(Path.GetFileName(file) + " (" + showProgress2.ToString() + "/" + link_count.ToString() + ")");
						}

						// found starts true only if a type list was given, and each set that is
						// not notset narrows it. Example: accept weblink|destproblem with require
						// destproblem rejects an entry whose type is weblink alone.
						bool found = (!string.IsNullOrEmpty(linkTypeList));
						if (iAcceptLinkTypes != LinkType.notset) found = found && (iAcceptLinkTypes & l.LinkType) != 0;
						if (iRequireLinkTypes != LinkType.notset) found = found && ((iRequireLinkTypes & l.LinkType) == iRequireLinkTypes);
						if (iRejectLinkTypes != LinkType.notset) found = found && ((iRejectLinkTypes & l.LinkType) == 0);

						// Any invalid_link_syntax value disables ordinary matches here, so only
						// the raw-destination check below produces findings.
						found = found && string.IsNullOrEmpty(alert_if_invalid_link);

						// Entries with an empty FullTargetPath pass the destination-pattern filter
						// untouched.
						if (!string.IsNullOrEmpty(destination_pattern))
						{
							if (!string.IsNullOrEmpty(l.FullTargetPath))
							{
								found = found && Regex.IsMatch(l.FullTargetPath, destination_pattern);
							}
						}
						
						// "*" matches every entry, even when found is false.
						if (
							(found)
							||
							(linkTypeList.Equals("*"))
						)
						{
							// matchIDs keeps one finding and one XML entry per bookmark ID;
							// matchCount therefore counts bookmarks, not entries.
							if (!matchIDs.Contains(l.ID))
							{
								if (!hideFindings) Extension.FindingPDF(activity, iParams, file, params_repl: new string[] { file, l.Name, l.Target });
								if (!string.IsNullOrEmpty(resultVar)) AddLinkToVar(result, l);

								matchCount++;
								matchIDs.Add(l.ID);
							}
						}
						if (!string.IsNullOrEmpty(alert_if_invalid_link))
						{
							if (!string.IsNullOrEmpty(l.DestRaw))
							{
								// The raw destination is cut at its first NUL character before the
								// regex runs, so trailing bytes after it are never matched.
								string s = l.DestRaw;
								if (s.Contains("\0")) s = s.Substring(0, s.IndexOf("\0"));
								if (Regex.IsMatch(s, alert_if_invalid_link))
								{
									// A separate ID list lets a bookmark be reported once here
									// even if it was already reported above; these hits do not add
									// to matchCount.
									if (!matchIDs2.Contains(l.ID))
									{
										if (!hideFindings) Extension.FindingPDF(activity, iParams, file, AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_format_problem"), false, new string[] { file, l.Name, s });
										if (!string.IsNullOrEmpty(resultVar)) AddLinkToVar(result, l);

										matchIDs2.Add(l.ID);
									}
								}
							}
						}
					}
				}
				else
				{
					// Counting mode: a non-numeric threshold keeps 30000. Findings appear only
					// when the distinct-ID count exceeds it.
					int ct = 30000;
					if (AutomatorGlobals.Misc.IsNumeric(threshold)) ct = Convert.ToInt32(threshold);
					if (!hideFindings)
					{
						if (link_count > ct)
						{
							// The finding reports the stored total _linkTotals[file][0], not
							// link_count, and only when such a total exists. A threshold of 0 or
							// less switches to the plain "has bookmarks" message.
							if (_linkTotals.ContainsKey(file) && (_linkTotals[file].Length > 0))
							{
								string thx;
								if (ct > 0)
									thx = AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_threshold", ct.ToString());
								else
									thx = AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_pdf_with_bookmarks");
								Extension.FindingPDF(activity, iParams, file, thx, false, new string[] { file, _linkTotals[file][0].ToString() });
							}
						}

						// The overall total adds the "#" entries of this extension and of
						// _yappExtension when present, and is written to the activity's reporting
						// info.
						long n_act_total = 0;

						if (_linkTotals.ContainsKey("#")
							&& (_linkTotals["#"].Length > 0))
							n_act_total = _linkTotals["#"][0];

						if (_yappExtension._linkTotals != null
							&& _yappExtension._linkTotals.ContainsKey("#")
							&& (_yappExtension._linkTotals["#"].Length > 0))
							n_act_total += _yappExtension._linkTotals["#"][0];

						_runtimeData.Reporting.UpdateInfo(((IWorkflowItem)activity).GUID,
							AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_total"),
							n_act_total.ToString()
							);
					}
				}

				// Counts are stored whenever a variable name is given, including zero.
				if (!string.IsNullOrEmpty(countVar))
				{
					Extension.SetVariable(countVar, link_count.ToString());
				}

				if (!string.IsNullOrEmpty(matchCountVar))
				{
					Extension.SetVariable(matchCountVar, matchCount.ToString());
				}

				if (!string.IsNullOrEmpty(resultVar))
				{
					// The result variable receives the name of a second variable, resultVar + "_",
					// which holds the XML. For "bm", bm becomes "bm_" and bm_ becomes the XML.
					Extension.SetVariable(resultVar, resultVar + "_");
					Extension.SetVariable(resultVar + "_", result.OuterXml);
				}
			}

			[Export("MethodExport")]
			[WorkflowExtensionExport(Id = "{8445F813-D948-480A-8DDA-16C6BEDDA3E0}",
				Category = "PDFIUM",
				Subject = "Bookmarks",
				Check = "Bookmarks, by Action type",
				Parameters = "pdf,ignore_file_list,show_ignored,action_types,search_javascript_for,hide_findings,save_result_to,save_success_to,save_error_to,process_multi_actions"
				, LicKey = "PDF")]
			public void pdfium_GetBookmarksByAction(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
			{

				// Same parameter lookup as Find Bookmarks, with action_types read as a regex or
				// "*".
				var iParams = Extension.GetActionParamsIndex(activity, modParams);
				var pars = activity.Implementations[iParams].ActionParameters;
				string file = Extension.GetParamResolved(P_PDF, pars, modParams, showStrParamNotes: false);
				string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, pars, modParams);
				string actionTypeList = Extension.GetParamResolved("action_types", pars, modParams, showStrParamNotes: false);
				string searchJavaScriptFor = Extension.GetParamResolved("search_javascript_for", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				bool showIgnored = AutomatorGlobals.Misc.BoolFromString(Extension.GetParam("show_ignored", pars, modParams, "false"));
				bool hideFindings = AutomatorGlobals.Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, showStrParamNotes: false, defaultValueString: "false"));
				string resultVar = Extension.GetParamResolved("save_result_to", pars, modParams, showStrParamNotes: false, defaultValueString: "").Trim();
			    bool processMultiActions = AutomatorGlobals.Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", pars, modParams, showStrParamNotes: false, defaultValueString: "false"));
				string success_tag = Extension.GetParamResolved("save_success_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string error_tag = Extension.GetParamResolved("save_error_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string casesensitive = Extension.GetParamResolved("case_sensitive", pars, modParams, showStrParamNotes: false, defaultValueString: "");

				// Cleared first so that early returns leave no stale value.
				if (!string.IsNullOrEmpty(resultVar))
				{
					Extension.SetVariable(resultVar, "");
				}

				if ((pdfium_IgnoreThisDocument(activity, iParams, true, file, ignoreFileList, showIgnored)) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
				List<LinkInfo> hl;
				PDFEx PdfLnkDoc = null;
				bool bClosePDFDocument = false;
				// Same cache-or-load path as Find Bookmarks; bookmarks are always fully processed
				// here (noProcess false).
				if (_listBookmarks.ContainsKey(file))
				{
					hl = _listBookmarks[file];
				}
				else
				{
					hl = new List<LinkInfo>();

					if (modParams == null || !modParams.ContainsKey(P_PDFEX))
					{
						PdfLnkDoc = this.pdfium_TryLoadPDF(file, modParams, true, false, null);
						bClosePDFDocument = true;

					}
					else
					{
						PdfLnkDoc = (PDFEx)modParams[P_PDFEX].Value;
					}

					if ((PdfLnkDoc.PdfiumDoc == null))
					{
						Extension.HandleError(activity, iParams, success_tag, error_tag, !hideFindings, "Document could not be opened: " + file);
						if (!string.IsNullOrEmpty(error_tag)) Extension.SetVariable(error_tag, "Could not open document");
						return;
					}

					int record = 0;
					this.pdfium_ProcessBookmarks(file, PdfLnkDoc, false, ref hl, 0, ref record, processMultiActions, "", casesensitive);

					AddFileToCachedBookmarkList(file);
					foreach (LinkInfo i2 in hl)
					{
						UpdateCachedBookmarkList(file, i2);
					}
				}

				var result = new XmlDocument();
				result.AppendChild(AutomatorGlobals.XmlHelper.Child(result, "root"));
				foreach (LinkInfo i2 in hl)
				{
					bool found = false;
					try
					{
						// A null Action becomes "", so "*" still matches bookmarks without an
						// action while a regex never does.
						if (i2.Action == null) i2.Action = "";
						if (actionTypeList.Equals("*"))
						{
							found = true;
						}
						else if (!string.IsNullOrEmpty(i2.Action) && Regex.IsMatch(i2.Action, actionTypeList, RegexOptions.IgnoreCase))
						{
							found = true;
						}
					}
					catch (Exception ex)
					{
						Logger.Error(ex.Message, ex);
					}

					if (found)
					{
						// An empty search text passes every matched bookmark. Otherwise its
						// JavaScript must contain the text as an exact, case-sensitive substring.
						if (
							string.IsNullOrEmpty(searchJavaScriptFor)
							||
							(
								!string.IsNullOrEmpty(i2.JSCode)
								&& i2.JSCode.Contains(searchJavaScriptFor)
							)
						)
						{
							if (!hideFindings) Extension.Finding(activity, iParams, "Bookmarks with specified action type(s)", params_repl: new string[] { file, i2.Name, i2.Action });
							if (!string.IsNullOrEmpty(resultVar)) AddLinkToVar(result, i2);
						}
					}
				}

				if (!string.IsNullOrEmpty(resultVar))
				{
					// Same indirection as above: resultVar names resultVar + "_", which holds the
					// XML of matched bookmarks.
					Extension.SetVariable(resultVar, resultVar + "_");
					Extension.SetVariable(resultVar + "_", result.OuterXml);
				}

				try
				{
					// The document is closed only if this method loaded it, after all use;
					// exceptions from Close are ignored.
					if (bClosePDFDocument)
						PdfLnkDoc.Close(modParams);
				}
				catch { }
			}


			[Export("MethodExport")]
			[WorkflowExtensionExport(Id = "{0BD3BAC8-FF28-4176-AB5E-492EA2632A5A}",
				Category = "PDFIUM",
				Subject = "Bookmarks",
				Check = "Bookmark totals",
				Parameters = "link_type,threshold,save_result_to,hide_findings,save_success_to,save_error_to",
				LicKey = "PDF")]
			public void pdfium_CheckBookmarkTotalThresholds(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
			{

				var iParams = Extension.GetActionParamsIndex(activity, modParams);
				var pars = activity.Implementations[iParams].ActionParameters;
				string linkType = Extension.GetParamResolved(P_LINK_TYPE, pars, modParams, showStrParamNotes: false);
				string threshold = Extension.GetParamResolved(P_THRESHOLD, pars, modParams, showStrParamNotes: false);
				bool hideFindings = AutomatorGlobals.Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, showStrParamNotes: false, defaultValueString: "false"));
				string resultVar = Extension.GetParamResolved("save_result_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				// Preset to "0" so that the variable reads 0 whenever the threshold is not
				// exceeded.
				if (!string.IsNullOrEmpty(resultVar)) Extension.SetVariable(resultVar, "0");
				string success_tag = Extension.GetParamResolved("save_success_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string error_tag = Extension.GetParamResolved("save_error_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");

			    // default threshold value is -1
                int thresholdInt = -1;
			    // With the default of -1 any total, including 0, exceeds the threshold and is
			    // reported.
			    if (AutomatorGlobals.Misc.IsNumeric(threshold)) thresholdInt = Int32.Parse(threshold);

				LinkType link_types = LinkType.notset;
				// The TryParse result is ignored. On failure link_types takes the enum's default
				// value, and only if that equals notset is the overall total branch used.
				Enum.TryParse(linkType, out link_types);

				// With baseline optimization enabled and a previous cache present, an attention
				// note is shown before the totals.
				if (
					_runtimeData.Get<bool>("r_baseline_optimization_enabled", false)
					&&
					(_runtimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null) != null)
				)
				{
					
					if (!hideFindings) Extension.Info(activity, iParams, null, "Attention!", true, new string[] { AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_baseline_note") });
				}


				if (link_types.Equals(LinkType.notset))
				{
					try
					{
						long x = 0;
						// The overall count is the "#" total of this extension plus that of
						// _yappExtension, each used only when present. Any exception is logged and
						// nothing is reported.
						if (_linkTotals != null && _linkTotals != null && _linkTotals.ContainsKey("#"))
							x = _linkTotals["#"][0];

						if (_yappExtension != null && _yappExtension._linkTotals != null && _yappExtension._linkTotals.ContainsKey("#"))
							x += _yappExtension._linkTotals["#"][0];

						if (x > thresholdInt)
						{
							if (!hideFindings) Extension.Finding(activity, iParams, AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_pdf_total"), params_repl: new string[] { x.ToString() });
							if (!string.IsNullOrEmpty(resultVar)) Extension.SetVariable(resultVar, x.ToString());
						}
					}
					catch (Exception ex)
					{
						Logger.Error("Error getting bookmark totals", ex);
					}
				}
				else
				{
					long x = 0;
					// For a named type, the count goes over every cached file and adds one per
					// distinct bookmark ID with at least one matching flag. For example, entries
					// 4,4,5 that all match add 2. IDs are tracked per file, so equal IDs in
					// different files both count.
					foreach (string filename in _listBookmarks.Keys)
					{
						List<int> IDs = new List<int>();
						foreach (LinkInfo link in _listBookmarks[filename])
						{
							if ((link.LinkType & link_types) != 0)
							{
								if (!IDs.Contains(link.ID))
								{
									x++;
									IDs.Add(link.ID);
								}
							}
						}
					}

					if (_yappExtension != null && _yappExtension._listBookmarks != null)
					{
						// _yappExtension's cached bookmark lists are counted the same way and
						// added to the same total.
						foreach (string filename in _yappExtension._listBookmarks.Keys)
						{
							List<int> IDs = new List<int>();
							foreach (LinkInfo link in _yappExtension._listBookmarks[filename])
							{
								if ((link.LinkType & link_types) != 0)
								{
									if (!IDs.Contains(link.ID))
									{
										x++;
										IDs.Add(link.ID);
									}
								}
							}
						}
					}

					if (x > thresholdInt)
					{
						if (!hideFindings) Extension.Finding(activity, iParams, AutomatorGlobals.I18N.AddWrapper("i18n_txt_rpt_pdf_total"), params_repl: new string[] { x.ToString() });
						if (!string.IsNullOrEmpty(resultVar)) Extension.SetVariable(resultVar, x.ToString());
					}
				}
			}

			[Export("MethodExport")]
			[WorkflowExtensionExport(Id = "{B54D05DF-7029-4991-83C6-54B3A027AC87}",
				Category = "PDFIUM",
				Subject = "Bookmarks",
				Check = "Bookmarks existence",
				Parameters = "pdf,ignore_file_list,page_threshold,bookmarks_min_count,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
				LicKey = "PDF")]
			public void pdfium_CheckBookmarkExistence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
			{
				var iParams = Extension.GetActionParamsIndex(activity, modParams);
				var pars = activity.Implementations[iParams].ActionParameters;
				string file = Extension.GetParamResolved(P_PDF, pars, modParams, showStrParamNotes: false);
				string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, pars, modParams);
				string pageThreshold = Extension.GetParamResolved("page_threshold", pars, modParams, showStrParamNotes: false);
				string bookmarkMinimumCount = Extension.GetParamResolved("bookmarks_min_count", pars, modParams, showStrParamNotes: false);
				bool showIgnored = AutomatorGlobals.Misc.BoolFromString(Extension.GetParam("show_ignored", pars, modParams, "false"));
				bool hideFindings = AutomatorGlobals.Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, showStrParamNotes: false, defaultValueString: "false"));
				string resultVar = Extension.GetParamResolved("save_result_to", pars, modParams, showStrParamNotes: false, defaultValueString: "").Trim();
				string report_text = Extension.GetParamResolved("report_text", pars, modParams, showStrParamNotes: false, defaultValueString: "").Trim();
				string success_tag = Extension.GetParamResolved("save_success_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");
				string error_tag = Extension.GetParamResolved("save_error_to", pars, modParams, showStrParamNotes: false, defaultValueString: "");

				if (!string.IsNullOrEmpty(resultVar))
				{
					Extension.SetVariable(resultVar, "");
				}

				// Defaults: documents must have more than 10 pages to be checked, and need at
				// least 1 bookmark.
				int pageThresholdInt = 10;
				if (AutomatorGlobals.Misc.IsNumeric(pageThreshold)) pageThresholdInt = Int32.Parse(pageThreshold);

				int bookmarkMinimumCountInt = 1;
				if (AutomatorGlobals.Misc.IsNumeric(bookmarkMinimumCount)) bookmarkMinimumCountInt = Int32.Parse(bookmarkMinimumCount);

				if ((pdfium_IgnoreThisDocument(activity, iParams, true, file, ignoreFileList, showIgnored)) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

				if (activity.IsTest) { return; }

				List<LinkInfo> hl;
				bool bClosePDFDocument = false;
				PDFEx PdfLnkDoc = null;
				// Unlike the other actions, the document is always loaded here, because page count
				// and bookmark presence come from the open document.
				hl = new List<LinkInfo>();

				if (modParams == null || !modParams.ContainsKey(P_PDFEX))
				{
					PdfLnkDoc = this.pdfium_TryLoadPDF(file, modParams, true, false, null);
					bClosePDFDocument = true;
				}
				else
				{
					PdfLnkDoc = (PDFEx)modParams[P_PDFEX].Value;
				}
				if ((PdfLnkDoc.PdfiumDoc == null))
				{
					Extension.HandleError(activity, iParams, success_tag, error_tag, !hideFindings, "Document could not be opened: " + file);
					if (!string.IsNullOrEmpty(error_tag)) Extension.SetVariable(error_tag, "Could not open document");
					return;
				}

				// Bookmarks are parsed only for files not yet cached; the branch below reads
				// _listBookmarks[file] and needs the entry to exist by then.
				if (!_listBookmarks.ContainsKey(file))
				{
					int record = 0;
					this.pdfium_ProcessBookmarks(file, PdfLnkDoc, false, ref hl, 0, ref record, false, "", "");

					AddFileToCachedBookmarkList(file);
					foreach (LinkInfo i2 in hl)
					{
						UpdateCachedBookmarkList(file, i2);
					}
				}

				if (PdfLnkDoc?.PdfiumDoc != null)
				{
					
					// For example, with the default threshold of 10, an 11-page file without
					// bookmarks is reported, while a 10-page file is not.
					if (((PdfLnkDoc.PdfiumDoc.Bookmarks == null) || (PdfLnkDoc.PdfiumDoc.Bookmarks.Count == 0))
						&& (PdfLnkDoc.PdfiumDoc.Pages.Count > pageThresholdInt))
					{
						if (!string.IsNullOrEmpty(resultVar))
						{
							Extension.SetVariable(resultVar, "no bookmarks|" + PdfLnkDoc.PdfiumDoc.Pages.Count.ToString());
						}
						// report_text, when given, replaces the page count as the second value of
						// the finding.
						if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iParams, file, params_repl: new string[] { file, PdfLnkDoc.PdfiumDoc.Pages.Count.ToString() });
						if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iParams, file, params_repl: new string[] { file, report_text });
					}
					else if( // check for external bookmarks only
						((PdfLnkDoc.PdfiumDoc.Bookmarks != null) && (PdfLnkDoc.PdfiumDoc.Bookmarks.Count > 0)
						&& (PdfLnkDoc.PdfiumDoc.Pages.Count > pageThresholdInt)
					    ))
					{
						// If any cached entry is an internal link, the file has internal
						// bookmarks; otherwise all of them are external.
						bool hasInternalBookmarks = false;
						// Entries of one bookmark share an ID, so bookmarks are counted by distinct ID.
						int bookmarkCount = _listBookmarks[file].Select(l => l.ID).Distinct().Count();
						foreach (var LnkInf in _listBookmarks[file])
						{
							if (LnkInf.IsInternalLink)
							{
								hasInternalBookmarks = true;
								break;
							}
						}

						// The external-only finding takes precedence: such a file is not also
						// checked against the minimum count.
						if (!hasInternalBookmarks)
						{
							if (!string.IsNullOrEmpty(resultVar))
							{
								Extension.SetVariable(resultVar, "only external bookmarks");
							}
							if (!hideFindings && string.IsNullOrEmpty(report_text)) 
								Extension.FindingPDF(activity, iParams, file, "Bookmarks exist, but all of them are external ones", true, 
									new string[] { file, PdfLnkDoc.PdfiumDoc.Pages.Count.ToString() });
							if (!hideFindings && !string.IsNullOrEmpty(report_text)) 
								Extension.FindingPDF(activity, iParams, file, params_repl: new string[] { file, report_text });
						}
						else if (bookmarkCount < bookmarkMinimumCountInt)
						{
							if (!string.IsNullOrEmpty(resultVar))
							{
								Extension.SetVariable(resultVar, "too few bookmarks|" + bookmarkCount.ToString());
							}
							if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iParams, file, params_repl: new string[] { file, bookmarkCount.ToString() });
							if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iParams, file, params_repl: new string[] { file, report_text });
						}

					}
				}

				try
				{
					// Closing happens last, only for a document this method loaded, and any
					// exception from it is swallowed.
					if (bClosePDFDocument)
						PdfLnkDoc.Close(modParams);
				}
				catch { }
			}
			#endregion


		}
	}
