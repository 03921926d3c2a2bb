using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

using Patagames.Pdf;
using Patagames.Pdf.Enums;

namespace ZALVAVIA.Automator
{
	public partial class WorkflowExtension_PDFIUM
	{
		[Export("MethodExport")]
		[WorkflowExtensionExportAttribute(Id = "{A62C0560-235A-495B-B8F5-408C64F48C09}", Category = "PDFIUM",
										  Subject = "Tables of Contents", Check = "Main CTD TOC references (crit. #1.5)",
										  Parameters = "toc_file,save_success_to,save_error_to,hide_findings",
			LicKey = "PDF")]
		public void pdfium_Check_NeeS_Criterion_1_5(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
			var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			//get the parameters for activity
			var tocFile = Extension.GetParamResolved("toc_file", actionParams, modParams); //absolute position, folder \m1 is expected to be in the same folder
			var processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", actionParams, modParams, "false"));
			var caseSensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
			var saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
			var suppressSuccessMessages = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
			//make sure toc-file exists
			if (!File.Exists(tocFile))
			{
				return;
			}
			//get directory of toc file
			var csvDocroot = new FileInfo(tocFile).DirectoryName;
			//set flags
			var expectM1 = File.Exists(Path.Combine(csvDocroot, "m1\\m1-toc.pdf"));
			var expectM2 = File.Exists(Path.Combine(csvDocroot, "m2\\m2-toc.pdf"));
			var expectM3 = File.Exists(Path.Combine(csvDocroot, "m3\\m3-toc.pdf"));
			var expectM4 = File.Exists(Path.Combine(csvDocroot, "m4\\m4-toc.pdf"));
			var expectM5 = File.Exists(Path.Combine(csvDocroot, "m5\\m5-toc.pdf"));
			//get the pdf hyperlinks of the main toc pdf file
			List<LinkInfo> pdfLinks;
			if (_listHyperlinks.ContainsKey(tocFile))
			{
				pdfLinks = _listHyperlinks[tocFile];
			}
			else
			{
				pdfLinks = new List<LinkInfo>();
				PDFEx pdfDocument;
				if (modParams == null || !modParams.ContainsKey(P_PDFEX))
					pdfDocument = pdfium_TryLoadPDF(tocFile, modParams);
				else
					pdfDocument = (PDFEx) modParams[P_PDFEX].Value;
				if (pdfDocument.PdfiumDoc == null)
				{
					Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !suppressSuccessMessages,
						"Document could not be opened: " + pdfDocument.File);
					return;
				}
#if !DEBUG
                    try
                    {
#endif
				var pageIndex = 0;
				pdfium_ProcessHyperlinks(tocFile, pdfDocument, false, ref pdfLinks, ref pageIndex, processMultiActions,
					caseSensitive);
				try
				{
					pdfDocument.Close(modParams);
				}
				catch
				{
					// ignored
				}
#if !DEBUG
                    }
                    catch (Exception ex)
                    {
                        if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                        Logger.Error(handler => handler("Could not process hyperlinks from {0}", tocFile), ex);
                        try { pdfDocument.Close(modParams); } catch { }
                        return;
                    }
#endif
				//update cached hyperlinks
				foreach (var linkInfo in pdfLinks)
				{
					UpdateCachedHyperlinkList(tocFile, linkInfo);
				}
			}
			if (expectM1 || expectM2 || expectM3 || expectM4 || expectM5)
			{
				bool foundM1 = !expectM1, foundM2 = !expectM2, foundM3 = !expectM3, foundM4 = !expectM4, foundM5 = !expectM5;
				foreach (var pdfLink in pdfLinks)
				{
					var rpath = Extension.BuildFullPath(csvDocroot, pdfLink.TargetFile).ToLower();
					if (expectM1 && rpath.Equals(Path.Combine(csvDocroot, "m1\\m1-toc.pdf").Replace('/', '\\').ToLower()))
					{
						foundM1 = true;
						ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
					}
					else if (expectM2 && rpath.Equals(Path.Combine(csvDocroot, "m2\\m2-toc.pdf").Replace('/', '\\').ToLower()))
					{
						foundM2 = true;
						ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
					}
					else if (expectM3 && rpath.Equals(Path.Combine(csvDocroot, "m3\\m3-toc.pdf").Replace('/', '\\').ToLower()))
					{
						foundM3 = true;
						ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
					}
					else if (expectM4 && rpath.Equals(Path.Combine(csvDocroot, "m4\\m4-toc.pdf").Replace('/', '\\').ToLower()))
					{
						foundM4 = true;
						ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
					}
					else if (expectM5 && rpath.Equals(Path.Combine(csvDocroot, "m5\\m5-toc.pdf").Replace('/', '\\').ToLower()))
					{
						foundM5 = true;
						ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
					}
					else
					{
						if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile,
							false, I18N.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc") + (string.IsNullOrEmpty(pdfLink.TargetFile) ? tocFile : pdfLink.TargetFile));
					}
				}
				if (!foundM1 && !suppressSuccessMessages)
					Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m1");
				if (!foundM2 && !suppressSuccessMessages)
					Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m2");
				if (!foundM3 && !suppressSuccessMessages)
					Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m3");
				if (!foundM4 && !suppressSuccessMessages)
					Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m4");
				if (!foundM5 && !suppressSuccessMessages)
					Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m5");
			}
			else
			{
				foreach (var file in IO.EnumerateFiles(csvDocroot, "*.*", SearchOption.AllDirectories))
				{
					if (file.Equals(Path.Combine(csvDocroot, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase))
						continue;
					var foundReference = false;
					foreach (var pdfLink in pdfLinks)
					{
						//we are only interested in internal path-links (external path-links cannot be anticipated)
						if ((pdfLink.LinkType & LinkType.iseq) != LinkType.iseq) continue;
						if ((pdfLink.LinkType & LinkType.idoc) == LinkType.idoc) continue;
						if ((pdfLink.LinkType & LinkType.rooted) == LinkType.rooted) continue;
						if (string.IsNullOrEmpty(pdfLink.TargetFile)) continue;
						if (Extension.BuildFullPath(csvDocroot, pdfLink.TargetFile).ToLower().Equals(file.Replace('/', '\\').ToLower()))
						{
							foundReference = true;
							ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
						}
					}
					if (!foundReference)
					{
						if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false,
							I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
					}
				}
			}
		}

		[Export("MethodExport")]
		[WorkflowExtensionExportAttribute(Id = "{62C84DC8-F293-4824-86CB-AB83798C7E99}", Category = "PDFIUM",
										  Subject = "Tables of Contents", Check = "Module TOC references (crit. #1.6)",
										  Parameters = "toc_file,ignore_file_list,save_success_to,save_error_to,hide_findings",
			LicKey = "PDF")]
		public void pdfium_Check_NeeS_Criteria_1_6_and_1_7(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
			var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			//get the parameters for activity
			var tocFile = Extension.GetParamResolved("toc_file", actionParams, modParams); //one-time resolved value
			var ignoreFileList = Extension.GetParamResolved(P_IGNORE_FILE_LIST, actionParams, modParams); //one-time resolved value
			var processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", actionParams, modParams, "false"));
			var caseSensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
			var saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
			var suppressSuccessMessages = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
			if (string.IsNullOrEmpty(tocFile))
			{
				//if there is no toc file, then all files must be linked to the main ctd
				var workingDirectory = new DirectoryInfo(Extension.GetVariable<string>("r_sequence_path_backslash"));
				foreach (var file in IO.EnumerateFiles(workingDirectory.FullName, "*.*", SearchOption.AllDirectories))
				{
					if (file.Equals(Path.Combine(workingDirectory.FullName, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase))
						continue;
					if (pdfium_IgnoreThisDocument(activity, actionParamsIndex, true, file, ignoreFileList, false))
					{
						continue;
					}
					//check if this file is linked (directly or otherwise) to the ctd-toc.pdf, m1-toc.pdf, m2-toc.pdf, ..., m5-toc.pdf,
					if (IsLinked(Path.Combine(workingDirectory.FullName, "ctd-toc.pdf"), file))
					{
						continue;
					}
					if (IsLinked(Path.Combine(workingDirectory.FullName, "m1\\m1-toc.pdf"), file))
					{
						continue;
					}
					if (IsLinked(Path.Combine(workingDirectory.FullName, "m2\\m2-toc.pdf"), file))
					{
						continue;
					}
					if (IsLinked(Path.Combine(workingDirectory.FullName, "m3\\m3-toc.pdf"), file))
					{
						continue;
					}
					if (IsLinked(Path.Combine(workingDirectory.FullName, "m4\\m4-toc.pdf"), file))
					{
						continue;
					}
					if (IsLinked(Path.Combine(workingDirectory.FullName, "m5\\m5-toc.pdf"), file))
					{
						continue;
					}
					if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false,
						I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
				}
			}
			else
			{
				//if there is a toc file, then all subfolders should have a link to either an m1-toc.pdf, m2-toc.pdf, m3-toc.pdf,
				//m4-toc.pdf or an m5-toc.pdf linked to the toc-file
				if (!File.Exists(tocFile))
				{
					return;
				}
				var rootFolder = new FileInfo(tocFile).DirectoryName;
				List<LinkInfo> pdfLinks;
				//get the hyperlinks for the toc file
				if (_listHyperlinks.ContainsKey(tocFile))
				{
					pdfLinks = _listHyperlinks[tocFile];
				}
				else
				{
					pdfLinks = new List<LinkInfo>();
					PDFEx pdfDocument;
					if (modParams == null || !modParams.ContainsKey(P_PDFEX))
						pdfDocument = pdfium_TryLoadPDF(tocFile, modParams);
					else
						pdfDocument = (PDFEx) modParams[P_PDFEX].Value;
					if (pdfDocument.PdfiumDoc == null)
					{
						Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !suppressSuccessMessages,
							"Document could not be opened: " + pdfDocument.File);
						return;
					}
#if !DEBUG
                    try
                    {
#endif
					var pageIndex = 0;
					pdfium_ProcessHyperlinks(tocFile, pdfDocument, false, ref pdfLinks, ref pageIndex, processMultiActions,
						caseSensitive);
					try
					{
						pdfDocument.Close(modParams);
					}
					catch
					{
						// ignored
					}
#if !DEBUG
                    }
                    catch (Exception ex)
                    {
                        if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                        Logger.Error(handler => handler("Could not process hyperlinks from {0}", tocFile), ex);
                        try { pdfDocument.Close(modParams); } catch { }
                        return;
                    }
#endif
				}
				//update cached hyperlinks
				foreach (var linkInfo in pdfLinks)
				{
					UpdateCachedHyperlinkList(tocFile, linkInfo);
				}
				//step 1: build a list of all files in the folder structure below the toc file
				var sourceDir = new DirectoryInfo(rootFolder);
				int index = 0;
				var fileList = new List<string>();
				fileList.AddRange(IO.EnumerateFiles(rootFolder, "*.*", SearchOption.AllDirectories));
				//list of "other bad references (links but no bookmarks to other folders)
				var otherTargets = new List<string>();
				//broken and corrupt links are reported during the first pass over the links only
				bool brokenLinksReported = false;
				foreach (string file in fileList)
				{
					//apply ignore-rule if defined
					if (pdfium_IgnoreThisDocument(activity, actionParamsIndex, true, file, ignoreFileList, false))
					{
						continue;
					}
					try
					{
						activity.ReportProgress(tocFile.Replace(rootFolder, "") + ":" + Path.GetFileName(file), index++, fileList.Count);
					}
					catch
					{
						//Error happens if the process was cancelled.
					}
					//step 2: for each file, process exit hyperlinks and validate them
					var referenceFound = false;
					foreach (var pdfLink in pdfLinks)
					{
						if ((pdfLink.LinkType & LinkType.broken) == LinkType.broken)
						{
							if (!suppressSuccessMessages && !brokenLinksReported)
								ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
						}
						if ((pdfLink.LinkType & LinkType.corrupt) == LinkType.corrupt)
						{
							if (!suppressSuccessMessages && !brokenLinksReported)
								ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
						}
						//we are only interested in internal path-links (external path-links cannot be anticipated)
						if ((pdfLink.LinkType & LinkType.iseq) != LinkType.iseq) continue;
						if ((pdfLink.LinkType & LinkType.idoc) == LinkType.idoc) continue;
						if ((pdfLink.LinkType & LinkType.rooted) == LinkType.rooted) continue;
						if (string.IsNullOrEmpty(pdfLink.TargetFile)) continue;
						var targetFile = Extension.BuildFullPath(rootFolder, pdfLink.TargetFile).ToLower().Replace('\\', Path.DirectorySeparatorChar);
						if (!Path.GetDirectoryName(targetFile).StartsWith(Path.GetDirectoryName(tocFile), StringComparison.InvariantCultureIgnoreCase))
						{
							//this case should be handled in a different check
							if (!otherTargets.Contains(targetFile) && !targetFile.Equals(Path.Combine(sourceDir.Parent.FullName, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase))
							{
								if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_incorrect_link_to", pdfLink.TargetFile));
								otherTargets.Add(targetFile);
							}
						}
						if (targetFile.Equals(file.ToLower()))
						{
							referenceFound = true;
						}
					}
					brokenLinksReported = true;
					if (!referenceFound && !file.EndsWith(Path.Combine("m1", "m1-toc.pdf")) && !file.EndsWith(Path.Combine("m2", "m2-toc.pdf")) && !file.EndsWith(Path.Combine("m3", "m3-toc.pdf")) && !file.EndsWith(Path.Combine("m4", "m4-toc.pdf")) && !file.EndsWith(Path.Combine("m5", "m5-toc.pdf")))
					{
						if (!suppressSuccessMessages)
							Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
					}
				}
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExportAttribute(Id = "{5A10B79D-C9CD-499C-9F37-6F43047E84E3}", Category = "PDFIUM",
										  Subject = "Tables of Contents", Check = "Main TOC references (VNeeS_010 2.3)",
										  Parameters = "toc_file,strict_nees_mode,ignore_file_list,forbid_links_to_add_info,save_success_to,save_error_to,hide_findings",
			LicKey = "PDF")]
		public void pdfium_Check_VNeeS_010(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
			var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
			//get the parameters for activity
			var tocFile = Extension.GetParamResolved("toc_file", actionParams, modParams);
			var strict = Misc.BoolFromString(Extension.GetParamResolved("strict_nees_mode", actionParams, modParams, false, "false"));
			var ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
			var forbidLinksToAddInfo = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", actionParams, modParams, false, "false"));
			var processMultiActions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, false, "false"));
			var caseSensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
			var saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
			var suppressSuccessMessages = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
			//make sure toc-file exists
			if (!File.Exists(tocFile))
			{
				return;
			}
			//get directory of toc file
			var csvDocroot = new FileInfo(tocFile).DirectoryName;
			//create a list of possible bookmark targets
			var possibleExpectations = new List<string>();
			if (File.Exists(Path.Combine(csvDocroot, @"p1\p1-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p1\p1-toc.pdf").ToLower());
			if (File.Exists(Path.Combine(csvDocroot, @"p2\p2-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p2\p2-toc.pdf").ToLower());
			if (File.Exists(Path.Combine(csvDocroot, @"p3\p3-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p3\p3-toc.pdf").ToLower());
			if (File.Exists(Path.Combine(csvDocroot, @"p3\3e-gmo\p3e-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p3\3e-gmo\p3e-toc.pdf").ToLower());
			if (File.Exists(Path.Combine(csvDocroot, @"p4\p4-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p4\p4-toc.pdf").ToLower());
			if (File.Exists(Path.Combine(csvDocroot, @"p5\p5-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p5\p5-toc.pdf").ToLower());
			if (File.Exists(Path.Combine(csvDocroot, @"p6\p6-toc.pdf"))) possibleExpectations.Add(Path.Combine(csvDocroot, @"p6\p6-toc.pdf").ToLower());
			//add-info are more complicated! first, list all folders inside
			foreach (var folderName in Directory.EnumerateDirectories(csvDocroot))
			{
				//if it is the add-info folder, skip
				if (folderName.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase)) continue;
				//for real folders, compute the two possible filenames
				var m2pdf = Path.Combine(folderName, "m2-toc.pdf");
				if (File.Exists(m2pdf)) possibleExpectations.Add(m2pdf.ToLower());
				var m3pdf = Path.Combine(folderName, "m3-toc.pdf");
				if (File.Exists(m3pdf)) possibleExpectations.Add(m3pdf.ToLower());
			}
			//written with '\', as BuildFullPath writes the link targets
			possibleExpectations = possibleExpectations.ConvertAll(f => f.Replace('/', '\\'));

			List<LinkInfo> pdfLinks;
			if (_listHyperlinks.ContainsKey(tocFile))
			{
				pdfLinks = _listHyperlinks[tocFile];
			}
			else
			{
				pdfLinks = new List<LinkInfo>();
				PDFEx pdfDocument;
				if (modParams == null || !modParams.ContainsKey(P_PDFEX))
					pdfDocument = pdfium_TryLoadPDF(tocFile, modParams);
				else
					pdfDocument = (PDFEx) modParams[P_PDFEX].Value;
				if (pdfDocument.PdfiumDoc == null)
				{
					Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !suppressSuccessMessages,
						"Document could not be opened: " + pdfDocument.File);
					return;
				}

				try
				{
					var pageIndex = 0;
					pdfium_ProcessHyperlinks(tocFile, pdfDocument, false, ref pdfLinks, ref pageIndex, processMultiActions,
						caseSensitive);
				}
				catch (Exception ex)
				{
					if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), false, tocFile);
					Logger.Error(handler => handler("Could not process hyperlinks from {0}", tocFile), ex);
				}
				try
				{
					pdfDocument.Close(modParams);
				}
				catch
				{
					// ignored
				}
				//update cached hyperlinks
				if (pdfLinks != null)
				{
					foreach (var linkInfo in pdfLinks)
					{
						UpdateCachedHyperlinkList(tocFile, linkInfo);
					}
				}
			}
			List<LinkInfo> pdfBookmarks;
			if (_listBookmarks.ContainsKey(tocFile))
			{
				pdfBookmarks = _listBookmarks[tocFile];
			}
			else
			{
				pdfBookmarks = new List<LinkInfo>();
				PDFEx pdfDocument;
				if (modParams == null || !modParams.ContainsKey(P_PDFEX))
					pdfDocument = pdfium_TryLoadPDF(tocFile, modParams);
				else
					pdfDocument = (PDFEx) modParams[P_PDFEX].Value;
				if (pdfDocument.PdfiumDoc == null)
				{
					Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !suppressSuccessMessages,
						"Document could not be opened: " + pdfDocument.File);
					return;
				}

				try
				{
					var pageIndex = 0;
					pdfium_ProcessBookmarks(tocFile, pdfDocument, false, ref pdfBookmarks, 0, ref pageIndex,
						processMultiActions, "", caseSensitive);
				}
				catch (Exception ex)
				{
					if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
					Logger.Error(handler => handler("Could not process bookmarks from {0}", tocFile), ex);
				}
				try
				{
					pdfDocument.Close(modParams);
				}
				catch
				{
					// ignored
				}
				//update cached bookmarks
				if (pdfBookmarks != null)
				{
					foreach (var bookmark in pdfBookmarks)
					{
						UpdateCachedBookmarkList(tocFile, bookmark);
					}
				}
			}


			if (possibleExpectations.Count > 0)
			{
				foreach (var link in pdfLinks)
				{
					var reference = Extension.BuildFullPath(csvDocroot, link.TargetFile).ToLower();
					if ((reference.Contains(@"/add-info/") || reference.Contains(@"\add-info\")) && forbidLinksToAddInfo)
					{
						if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile), false, "Found link pointing to document in add-info (which is not allowed): " + reference.Replace(csvDocroot.Replace('/', '\\').ToLower() + "\\", ""));
					}
					if (possibleExpectations.Contains(reference.ToLower()))
					{
						//expected, therfore yay! remove this feature, so that we have a list of broken links
						possibleExpectations.Remove(reference);
					}
					else
					{
						//INVERTED! all other hyperlinks are bad, except links to toc files!
						if (!suppressSuccessMessages && strict && !string.IsNullOrEmpty(link.TargetFile) && !link.TargetFile.ToLower().EndsWith("-toc.pdf"))
							Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, I18N.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc") + reference.Replace(csvDocroot.Replace('/', '\\').ToLower() + "\\", ""));
					}
					if (!suppressSuccessMessages) ReportBrokenLink(activity, actionParamsIndex, link, tocFile);
				}
				foreach (var bookmark in pdfBookmarks)
				{
					var reference = Extension.BuildFullPath(csvDocroot, bookmark.TargetFile).ToLower();
					if ((reference.Contains(@"/add-info/") || reference.Contains(@"\add-info\")) && forbidLinksToAddInfo)
					{
						if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile), true, "Found bookmark pointing to document in add-info (which is not allowed): " + reference.Replace(csvDocroot.Replace('/', '\\').ToLower() + "\\", ""));
					}
					if (possibleExpectations.Contains(reference.ToLower()))
					{
						//expected, therfore yay! remove this feature, so that we have a list of broken links
						possibleExpectations.Remove(reference);
					}
					else
					{
						//INVERTED! all other bookmarks are bad, except links to toc files!
						if (!suppressSuccessMessages && strict && !string.IsNullOrEmpty(bookmark.TargetFile) && !bookmark.TargetFile.ToLower().EndsWith("-toc.pdf"))
							Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc") + reference.Replace(csvDocroot.Replace('/', '\\').ToLower() + "\\", ""));
					}
					if (!suppressSuccessMessages) ReportBrokenBookmark(activity, actionParamsIndex, bookmark, tocFile);
				}
				if (!suppressSuccessMessages)
				{
					foreach (var item in possibleExpectations)
					{
						Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc") + item.Replace(csvDocroot.Replace('/', '\\').ToLower() + "\\", ""));
					}
				}
			}
			else
			{
				foreach (var file in IO.EnumerateFiles(csvDocroot, "*.*", SearchOption.AllDirectories))
				{
					//if we are in the gtoc then we are good
					if (file.Equals(Path.Combine(csvDocroot, @"gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase))
						continue;
					//url-links to files in add-info are wrong
					if (file.ToLower().Replace('/', '\\').Contains(@"\add-info\"))
					{
						if (IsLinked(Path.Combine(csvDocroot, @"gtoc.pdf"), file) && forbidLinksToAddInfo)
						{
							if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, file);
						}
					}
					if (string.IsNullOrEmpty(ignoreFileList))
					{
						//no ignore list
						//maybe this is a file in an extra content section
						if (file.ToLower().Replace('/', '\\').Contains(@"\add-info\")) continue;
					}
					else
					{
						if (pdfium_IgnoreFile(file.ToLower(), ignoreFileList)) continue;
					}


					var foundReference = false;
					foreach (var pdfLink in pdfLinks)
					{
						//we are only interested in internal path-links (external path-links cannot be anticipated)
						if ((pdfLink.LinkType & LinkType.iseq) != LinkType.iseq) continue;
						if ((pdfLink.LinkType & LinkType.idoc) == LinkType.idoc) continue;
						if ((pdfLink.LinkType & LinkType.rooted) == LinkType.rooted) continue;
						if (string.IsNullOrEmpty(pdfLink.TargetFile)) continue;
						if (Extension.BuildFullPath(csvDocroot, pdfLink.TargetFile).ToLower().Equals(file.Replace('/', '\\').ToLower()))
						{
							foundReference = true;
							if (!suppressSuccessMessages)
								ReportBrokenLink(activity, actionParamsIndex, pdfLink, tocFile);
						}
					}
					if (!foundReference)
					{
						//if not found yet, try the bookmarks
						foreach (var bookmark in pdfBookmarks)
						{
							//we are only interested in internal path-links (external path-links cannot be anticipated)
							if ((bookmark.LinkType & LinkType.iseq) != LinkType.iseq) continue;
							if ((bookmark.LinkType & LinkType.idoc) == LinkType.idoc) continue;
							if ((bookmark.LinkType & LinkType.rooted) == LinkType.rooted) continue;
							if (string.IsNullOrEmpty(bookmark.TargetFile)) continue;
							if (Extension.BuildFullPath(csvDocroot, bookmark.TargetFile).ToLower().Equals(file.Replace('/', '\\').ToLower()))
							{
								foundReference = true;
								if (!suppressSuccessMessages)
									ReportBrokenBookmark(activity, actionParamsIndex, bookmark, tocFile);
							}
						}
					}
					if (!foundReference)
					{
						if (!suppressSuccessMessages) Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
					}
				}
			}
		}
	}
}
