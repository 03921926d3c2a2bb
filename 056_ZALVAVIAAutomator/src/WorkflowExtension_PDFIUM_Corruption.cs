/*
 * Decides whether PDF files are corrupted, password protected or excluded by ignore filters, and
 * reports the result to the workflow. pdfium_TryLoadPDF opens a file through Pdfium and records
 * each failure in shared lists: corrupted files, files with a user password, and files with
 * certificate protection. pdfium_IgnoreThisDocumentEx and pdfium_IsCorruptedPDF then read those
 * lists, and pdfium_IsCorruptedPDF holds ThisLock while it does. pdfium_CheckForCorruptedPDF
 * chains several tests: the cached corruption lookup, the page content scan (Pdfium, or the YAPP
 * parser for a YAPP document), the XFA placeholder test and a trailer test on the last 1024
 * characters. pdfium_CheckPreviousPDFValidationResults lets an unchanged file be skipped by using
 * an XML cache from an earlier run.
 */
using System;
using System.Collections.Generic;
using Common.Logging; // Common.Logging.dll
using System.ComponentModel.Composition;
using ZALVAVIA.Automator; // AutomatorContracts.dll
using ZALVAVIA.Automator.Globals;
using System.Text.RegularExpressions;
using System.IO;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Zalvavia.YAPP;
using System.Linq;
using System.Xml;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
		#region [ Properties and Methodes (1) ]

		#region [ Object ]

		/// <summary>
		/// Workflow action that reports one PDF as corrupted or invalid. It resets the output
		/// variables and applies the skip filters. It reuses a document already loaded into
		/// modParams, or loads one itself. Any test that finds a problem makes the file count as
		/// corrupted. A corrupted file gets a finding and a "corrupted" result. A sound file adds
		/// its page count to r_pdf_total_pages. An exception counts as corruption and sets
		/// save_success_to to "false".
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{05D85C5A-DDC6-4D0A-BA5B-0226A79B8471}", Category = "PDFIUM", Subject = "Initialization", Check = "PDF loading without loop", Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,save_success_to,report_text,save_trailer_error_to", LicKey = "PDF")]
		public void pdfium_CheckForCorruptedPDF(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			// Selects the implementation whose ActionParameters supply the defaults below;
			// modParams values are passed alongside them for each lookup.
			int iImplementationToUse = Extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[iImplementationToUse].ActionParameters;

			bool show_ignored, skip_page_check, hide_findings;
			string file, save_result_to, save_success_to, report_text, save_trailer_error_to, ignore_file_list, identify_xfa;

			ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams, "");
			file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false, "");
			show_ignored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
			skip_page_check = Misc.BoolFromString(Extension.GetParam("skip_page_check", actionParams, modParams, "false"));
			hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
			save_result_to = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();
			save_success_to = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
			report_text = Extension.GetParamResolved("report_text", actionParams, modParams, false, "").Trim();
			save_trailer_error_to = Extension.GetParamResolved("save_trailer_error_to", actionParams, modParams, false, "").Trim();
			// The identification strings are separated by '|'. They are later split into a list
			// for pdfium_IsCorrruptedXFA.
			identify_xfa = Extension.GetParamResolved("xfa_corruption", actionParams, modParams, false, "Please wait...|viewer may not be able to display this type of document");
			// A parameter that resolves to an empty string would switch the XFA text test off, so
			// the default list is restored instead.
			if (string.IsNullOrEmpty(identify_xfa)) identify_xfa = "Please wait...|viewer may not be able to display this type of document";

			// The outputs are reset before any early return, so a skipped or test run never leaves
			// a value from an earlier call. Success starts as "true" and only the exception path
			// sets it to "false".
			if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "");
			if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "true");
			if (!string.IsNullOrEmpty(save_trailer_error_to)) Extension.SetVariable(save_trailer_error_to, "");

			// ignore corrupted not necessary - just not PDF or PDF is ignored
			if (pdfium_IgnoreThisDocumentEx(activity, iImplementationToUse, true, file, ignore_file_list, false, show_ignored)) return;
			// The extension is compared case-insensitively, so "A.PDF" passes and "a.pdf.bak"
			// returns.
			if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
			// In test mode nothing is opened, and the reset output values stay as they are.
			if (activity.IsTest) return;

			PDFEx pex = null;
			bool bUseFileNotDictionary = false;

			try
			{
				// A document stored under P_PDFEX by an earlier step is reused and not closed
				// here. bUseFileNotDictionary marks a document this method loaded itself and must
				// close.
				if (modParams == null || !modParams.ContainsKey(P_PDFEX))
				{
					// returnNullWhenCorrupted is false, so pex is returned even when loading
					// failed; its PdfiumDoc is then null.
					pex = pdfium_TryLoadPDF(file, modParams, false, false);
					bUseFileNotDictionary = true;
				}
				else
				{
					pex = (PDFEx)modParams[P_PDFEX].Value;
				}

				// openFileIfNecessary is left false, so this only looks up the cached corruption
				// list. That list may have just been filled by pdfium_TryLoadPDF, through a load
				// exception or a bad header.
				bool bCorrupted = pdfium_IsCorruptedPDF(activity, file, identify_xfa);
				int iWrongPage = 0;

				// Page and XFA checks are skipped for password or security protected files because
				// their content cannot be read.
				if (!pex.IsUserPasswordSet && !pex.IsSecurityException)
				{
					// The result is a 1-based page number, 0 for no problem, or -1 when there is
					// no readable document or no pages.
					iWrongPage = pdfium_CheckInvalidPageContent(activity, pex);

					// The XFA test runs only while nothing has been found yet; once corruption is
					// found it stays true. A result of -1 is not 0, so a document without pages
					// also counts as corrupted, but it gets no page detail.
					bCorrupted = (!bCorrupted && iWrongPage == 0)
						? pdfium_IsCorrruptedXFA(pex, string.IsNullOrEmpty(identify_xfa) ? null : identify_xfa.Split('|').ToList())
						: true;
				}

				// Final test for otherwise sound files: a PDF tail must contain both "startxref"
				// and "%%EOF".
				if (!bCorrupted)
				{
					try
					{
						using (FileStream fs = new FileStream(file, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							using (StreamReader reader = new StreamReader(fs))
							{
								string sTrailer = "";
								// A file of 1024 bytes or less is read from its start; a larger
								// one is read from 1024 bytes before its end.
								if (reader.BaseStream.Length > 1024)
									reader.BaseStream.Seek(-1024, SeekOrigin.End);
								Char[] cText = new Char[1024];
								// Read may return fewer than 1024 characters, so the string is
								// built only from the count actually read.
								sTrailer = new String(cText, 0, reader.Read(cText, 0, 1024));
								bool startxref = sTrailer.Contains("startxref");
								bool eofx = sTrailer.Contains("%" + "%EOF");
								if (!startxref || !eofx)
								{
									Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Unexpected characters after the trailer (pdfium): {0}", file)));
									bCorrupted = true;
									// When both markers are missing, eofx is false and the message
									// is "Missing %%EOF"; only a file that has "%%EOF" but no
									// "startxref" gets "Missing startxref".
									if (!string.IsNullOrEmpty(save_trailer_error_to)) Extension.SetVariable(save_trailer_error_to, eofx ? "Missing startxref" : "Missing %%EOF");
								}
							}
						}
					}
					catch { }
				}

				if (bCorrupted)
				{
					// A non-empty report_text replaces the default detail text, which is the file
					// path plus, when a bad page was found, that page number.
					if (!hide_findings && string.IsNullOrEmpty(report_text))
					{
						if (iWrongPage > 0)
						{
							Extension.FindingPDF(activity, iImplementationToUse, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, file + I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", iWrongPage.ToString()));
						}
						else
						{
							Extension.FindingPDF(activity, iImplementationToUse, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, file);
						}
					}

					if (!hide_findings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iImplementationToUse, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, report_text);

					// The result has the form "corrupted" or "corrupted:<page>", for example
					// "corrupted:3" when page 3 holds the first invalid Contents entry.
					if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "corrupted" + (iWrongPage > 0 ? ":" + iWrongPage.ToString() : ""));
				}
				else
				{
					// The read, add and write on the shared page total run under ThisLock, so
					// concurrent callers that hold the same lock do not lose additions.
					lock (ThisLock)
					{
						// number of pages
						double r_pdf_total_pages = Extension.GetVariable<double>("r_pdf_total_pages", 0);
						r_pdf_total_pages = r_pdf_total_pages + pex.GetPageCount();
						Extension.SetVariable("r_pdf_total_pages", r_pdf_total_pages);
					}
				}

				try
				{
					// Only a document loaded by this method is closed; a document taken from
					// modParams stays open for later steps.
					if (bUseFileNotDictionary) pex.Close(modParams);
				}
				catch { }
			}
			catch (Exception e)
			{
				// Adding the file to the corruption list makes later cached lookups in
				// pdfium_IsCorruptedPDF and pdfium_IgnoreThisDocumentEx treat it as corrupted.
				AddToListOfCorruptedPDFs(file);

				if (!hide_findings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iImplementationToUse, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, file);
				if (!hide_findings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, iImplementationToUse, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, report_text);

				Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Error in PDF analysis: {0}", file)), e);
				// The "!" prefix separates an analysis error from a "corrupted" result in the same
				// variable.
				if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "!" + e.Message);
				if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "false");

				try
				{
					// pex can still be null here if loading threw, so the close is wrapped in its
					// own try block.
					if (bUseFileNotDictionary) pex.Close(modParams);
				}
				catch { }
			}
		}

        /// <summary>
        /// Indicates if the specified pdf document will be skipped or not
        /// </summary>
        /// <param name="skipWhenUserPasswordSet">determines if a pdf file will be skipped when a user password is defined</param>
        /// <param name="file">the pdf file to be checked</param>
        /// <param name="ignoreList">a semicolon separated list of filters for all the files to be skipped</param>
        /// <param name="showIgnored">enables the tracking of all files to be skipped</param>
        public bool pdfium_IgnoreThisDocument(IWorkflowActivity activity, int implementationIndex, bool skipWhenUserPasswordSet, string file, string ignoreList, bool showIgnored = false)
        {
            // Same as the Ex variant with ignoreCorrupted true, so a known corrupted or password
            // protected file is also reported as skipped.
            return pdfium_IgnoreThisDocumentEx(activity, implementationIndex, skipWhenUserPasswordSet, file, ignoreList, true, showIgnored);
        }

        /// <summary>
        /// Indicates if the specified pdf document will be skipped or not
        /// </summary>
        /// <param name="skipWhenUserPasswordSet">determines if a pdf file will be skipped when a user password is defined</param>
        /// <param name="file">the pdf file to be checked</param>
        /// <param name="ignoreList">a semicolon separated list of filters for all the files to be skipped</param>
        /// <param name="ignoreCorrupted">determines if this corrupted file will be skipped</param>
        /// <param name="showIgnored">enables the tracking of all files to be skipped</param>
        public bool pdfium_IgnoreThisDocumentEx(IWorkflowActivity activity, int implementationIndex, bool skipWhenUserPasswordSet, string file, string ignoreList, bool ignoreCorrupted, bool showIgnored = false)
        {
            // Without openFileIfNecessary this only tells whether the file is already in the
            // corruption list; no file is opened.
            bool result = pdfium_IsCorruptedPDF(activity, file, "");

            // The password and certificate lists hold lower-cased paths, matching how
            // pdfium_TryLoadPDF adds them.
            if (_filesWithUserPassword.Contains(file.ToLower()) & skipWhenUserPasswordSet) result = true;

            if (_filesWithCertificateProtection.Contains(file.ToLower()) & skipWhenUserPasswordSet) result = true;

            bool matchesIgnoreList = false;

            // Filters are evaluated only when the file is not already flagged, so for a flagged
            // file matchesIgnoreList stays false here.
            if (!string.IsNullOrEmpty(ignoreList) && !result)
            {
                try
                {
                    #region [ Filers from Settings ]

                    // Resolving variables such as "$r_guid$"
                    ignoreList = _runtimeData.ResolveVariables(ignoreList, false, 0);
                    if (!string.IsNullOrEmpty(ignoreList))
                    {
                        // Entries are split on commas. An entry starting with "RegEx:" or
                        // "[regex]" is a regular expression once profile variables are resolved
                        // and the prefix removed. Any other entry is a case-insensitive substring,
                        // so "\draft" matches "C:\Docs\Draft\a.pdf".
                        foreach (string s in ignoreList.Split(','))
                        {
                            if (s.StartsWith("RegEx:"))
                            {
                                Regex r = new Regex(_profileData.ResolveVariables(s, true).Replace("RegEx:", ""));
                                if (r.IsMatch(file))
                                {
                                    matchesIgnoreList = true;
                                    break;
                                }
                            }
                            else if (s.StartsWith("[regex]"))
                            {
                                Regex r = new Regex(_profileData.ResolveVariables(s, true).Replace("[regex]", ""));
                                if (r.IsMatch(file))
                                {
                                    matchesIgnoreList = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (file.ToLower().Contains(s.ToLower()))
                                {
                                    matchesIgnoreList = true;
                                    break;
                                }
                            }
                        }
                    }

                    #endregion
                }
                catch { } // no Exception expected here
            }


            // During loop initialization, logging, reporting and the global INIT filters are all
            // skipped.
            if (!activity.IsLoopInit)
            {
                if (matchesIgnoreList) Logger.Info(new Action<FormatMessageHandler>(handler => handler.Invoke("Rule {0} / Impl {1} - Ignored file: {2}", activity.Name, implementationIndex, file)));

                // Reporting is done once per activity, through implementation 0, and only when
                // showIgnored is set.
                if (showIgnored && implementationIndex == 0)
                {
                    // Resolving variables such as "$r_guid$"
                    if (!string.IsNullOrEmpty(ignoreList))
                    {
                        // Registers this activity's filter and, on a match, raises its counter.
                        // The report shows this activity's filters together with the INIT filters,
                        // and the two counters added together.
                        AddToIgnoredFilesFilters(activity.GUID, ignoreList);

                        if (matchesIgnoreList) UpdateIgnoredFilesCounters(activity.GUID);

                        if (_ignoredFilesCounters.ContainsKey("INIT")) ignoreList = ignoreList + "," + GetIgnoredFilesFilter("INIT");

                        int iIgnoredFilesCounter = GetIgnoredFilesCounter("INIT") + GetIgnoredFilesCounter(activity.GUID);

                        _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.L10N("i18n_txt_rpt_pdf_ignore_list"),
                            string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreList),
                            string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files"), iIgnoredFilesCounter.ToString()),
                            string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_corrupted"), GetCorruptedPDFCounter().ToString()));
                    }
                    else if (GetCorruptedPDFCounter() > 0)
                    {
                        _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.L10N("i18n_txt_rpt_pdf_ignore_corrupted_list"),
                            string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_corrupted"), GetCorruptedPDFCounter().ToString()));
                    }
                }

                // The global INIT filters are applied as well, even when the activity has its own
                // list. A file matching either list is skipped.
                ignoreList = GetIgnoredFilesFilter("INIT");
                if (!string.IsNullOrEmpty(ignoreList) && !result)
                {
                    try
                    {
                        foreach (string s in ignoreList.Split(','))
                        {
                            // Both regex prefixes are handled in one branch here, and each is
                            // removed from the entry before compiling.
                            if (s.StartsWith("RegEx:") || s.StartsWith("[regex]"))
                            {
                                Regex r = new Regex(_profileData.ResolveVariables(s, true).Replace("RegEx:", "").Replace("[regex]", ""));
                                if (r.IsMatch(file))
                                {
                                    matchesIgnoreList = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (file.ToLower().Contains(s.ToLower()))
                                {
                                    matchesIgnoreList = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch { } // no Exception expected here
                }
            }

            // With ignoreCorrupted true, a corrupted or protected file counts as ignored;
            // otherwise only a filter match does.
            return ignoreCorrupted ? matchesIgnoreList || result : matchesIgnoreList;
        }

        /// <summary>
        /// Try to load a PDF
        /// </summary>
        /// <param name="file">the pdf file to be checked</param>
        /// <param name="returnNullWhenCorrupted">blank the PDF document if the PDF file is corrupted</param>
        /// <param name="loadNamedDestinations">enables the reading of Named Destinations</param>
        public PDFEx pdfium_TryLoadPDF(string file, Dictionary<string, ActionParam> modParams, bool returnNullWhenCorrupted = true, bool loadNamedDestinations = false, IWorkflowActivity activity = null)
        {
            // A PDFEx is returned on every path; on failure only File and the protection flags are
            // set, and PdfiumDoc stays null.
            PDFEx pex = new PDFEx();
            try
            {
                pex.IsUserPasswordSet = false;
                pex.File = file;
                pex.Forms = new PdfForms();
                // Passing the PdfForms object to Load ties the form handling to this document, so
                // the XFA test can later inspect it.
                pex.PdfiumDoc = PdfDocument.Load(file, pex.Forms);

                if (loadNamedDestinations)
                {
                    int qc = pex.PdfiumDoc.NamedDestinations.Count;

                    #region [--- READ NamedDestinations ---]
                    try
                    {
                        if (pex.PdfiumDoc.NamedDestinations != null)
                        {
                            // A failure while reading named destinations is logged but does not
                            // count as corruption.
                            GetNamedDestinations(pex);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Error in NamedDestination list (pdfium): {0}", file)), ex);
                    }
                    #endregion
                }

                try
                {
                    string text = "";

                    // Header test: the first line of a PDF is expected to be short. For example
                    // "%PDF-1.7" is 8 characters, so a trimmed first line longer than 10
                    // characters marks the file as corrupted even though Pdfium opened it.
                    using (StreamReader reader = File.OpenText(file))
                    {
                        text = reader.ReadLine();
                    }

                    if (text.Trim().Length > 10)
                    {
                        AddToListOfCorruptedPDFs(file);
                        Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Invalid File Header (pdfium): {0}", file)));
                    }
                }
                catch { }

                Logger.Info(new Action<FormatMessageHandler>(handler => handler.Invoke("Opened PDFIUM: {0}", file)));
            }
            catch (Patagames.Pdf.Net.Exceptions.InvalidPasswordException)
            {
                // A user password does not count as corruption. The file is recorded so that
                // pdfium_IgnoreThisDocumentEx can skip it when asked.
                pex.File = file;
                pex.IsUserPasswordSet = true;
                if (!_filesWithUserPassword.Contains(file.ToLower())) _filesWithUserPassword.Add(file.ToLower());
            }
            catch (Patagames.Pdf.Net.Exceptions.UnsupportedSecuritySchemeException)
            {
                // An unsupported security handler is recorded separately as certificate protection
                // and sets IsSecurityException, so callers skip the page checks.
                pex.File = file;
                pex.IsUserPasswordSet = false;
                pex.IsSecurityException = true;
                if (!_filesWithCertificateProtection.Contains(file.ToLower())) _filesWithCertificateProtection.Add(file.ToLower());
            }
            catch (Exception ex)
            {
                // Any other load failure marks the file as corrupted, so every later cached lookup
                // returns true for it.
                AddToListOfCorruptedPDFs(file);
                Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Error in PDF analysis (pdfium): {0}", file)), ex);
            }

            #region [ [Optional: Blank (= replace by empty) the PDF document if the PDF file is corrupted] ]
            // When asked, runs the same chain as pdfium_CheckForCorruptedPDF and then drops
            // PdfiumDoc. Callers see a corrupted file as a PDFEx with a null PdfiumDoc.
            if (returnNullWhenCorrupted)
            {
                // bCorrupted or not?
                string bCorruptedIdentificationStrings = Extension.GetVariable("r_pdf_xfa_error_tag", "Please wait...| viewer may not be able to display this type of document");
                bool bCorrupted = pdfium_IsCorruptedPDF(activity, file, bCorruptedIdentificationStrings);

                if (!pex.IsUserPasswordSet && !pex.IsSecurityException)
                {
                    // hack via Patagames for visually identification but not technical correct identification
                    bCorrupted = (!bCorrupted && pdfium_CheckInvalidPageContent(activity, pex) == 0)
                        ? pdfium_IsCorrruptedXFA(pex, string.IsNullOrEmpty(bCorruptedIdentificationStrings) ? null : bCorruptedIdentificationStrings.Split('|').ToList())
                        : true;
                }

                if (!bCorrupted)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(file, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader reader = new StreamReader(fs))
                            {
                                string sTrailer = "";
                                if (reader.BaseStream.Length > 1024)
                                    reader.BaseStream.Seek(-1024, SeekOrigin.End);
                                char[] cText = new Char[1024];
                                sTrailer = new String(cText, 0, reader.Read(cText, 0, 1024));
                                // Unlike the action above, a trailer failure here also adds the
                                // file to the corruption list.
                                if (!sTrailer.Contains("startxref") || !sTrailer.Contains("%" + "%EOF"))
                                {
                                    AddToListOfCorruptedPDFs(file);
                                    Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Unexpected characters after the trailer (pdfium): {0}", file)));
                                    bCorrupted = true;
                                }
                            }
                        }
                    }
                    catch { }
                }

                if (bCorrupted) pex.PdfiumDoc = null;
            }
            #endregion

            #region [--- STORE PDF DOC IN MODPARAMS ----]
            // The document is shared with later steps only when modParams carries "#index".
            // Dictionary.Add throws if P_PDFEX is already present, so this must run once per
            // modParams.
            if (modParams != null && modParams.ContainsKey("#index"))
            {
                var value = new ActionParam();
                value.Value = pex;
                modParams.Add(P_PDFEX, value);
            }

            if (pex != null && _yappExtension != null)
            {
                // A file that Pdfium opened, or that only needs a password, is taken off the YAPP
                // extension's corruption list. This keeps the two extensions from disagreeing
                // about the file.
                if (pex.PdfiumDoc != null || pex.IsUserPasswordSet)
                {
                    // remove from list of corrupted PDFs
                    try
                    {
                        _yappExtension.RemoveFromListOfCorruptedPDFs(file);
                    }
                    catch { }
                }
            }
            #endregion

            return pex;
        }

        /// <summary>
        /// Tells whether a file is corrupted. The cached list answers first; only with
        /// openFileIfNecessary is an unexamined file actually opened and tested. The whole check
        /// runs under ThisLock, and any exception yields false.
        /// </summary>
        internal bool pdfium_IsCorruptedPDF(IWorkflowActivity activity, string file, string identificationXFA, bool openFileIfNecessary = false)
        {
            lock (ThisLock)
            {
                try
                {
                    // check if PDF is already proven to be corrupted
                    if (_corruptedOrInvalidPDFs.Contains(file.ToLower())) return true;

                    // Without permission to open the file, a file not in the list counts as sound.
                    if (!openFileIfNecessary) return false;

                    // A file is opened only if neither extension has already collected hyperlinks
                    // from it or examined it. Otherwise false is returned without a test.
                    if (!_listHyperlinks.ContainsKey(file) && (_yappExtension._listHyperlinks == null || !_yappExtension._listHyperlinks.ContainsKey(file)) && _examinedFiles_ev5_549.Contains(file) == false && (_yappExtension._examinedFiles_ev5_549 == null || !_yappExtension._examinedFiles_ev5_549.Contains(file)))
                    {
                        bool isCorrupted = false;
                        // Only .pdf files inside the current sequence folder are tested. The "???"
                        // default keeps the folder test from matching when the variable is unset.
                        if (Extension.IsFileInContextFolder(file, Extension.GetVariable<string>("r_sequence_path_backslash", "???")) && file.ToLower().EndsWith(".pdf"))
                        {
                            // marks the file as processed
                            _examinedFiles_ev5_549.Add(file);

                            // trys to load the PDF document
                            PDFEx pex = pdfium_TryLoadPDF(file, null, false, false);

                            // Tests run in order and stop at the first one that finds a problem.
                            // The order is: no document, then a Pdfium document with zero pages,
                            // then a non-zero page content result, then the XFA placeholder text.
                            if (pex.PdfiumDoc == null && pex.YappDoc == null) isCorrupted = true;

                            if (!isCorrupted && pex.PdfiumDoc != null && (pex.PdfiumDoc.Pages == null || pex.PdfiumDoc.Pages.Count == 0)) isCorrupted = true;

                            if (!isCorrupted && pdfium_CheckInvalidPageContent(activity, pex) != 0) isCorrupted = true;

                            // Step 2a: Check PDF document view
                            try
                            {
                                if (!isCorrupted) isCorrupted = pdfium_IsCorrruptedXFA(pex, string.IsNullOrEmpty(identificationXFA) ? null : identificationXFA.Split('|').ToList());
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("Error checking for being a corrupted XFA document: {0}", file)), ex);
                            }

                            // A positive result is cached, so every later call returns true from
                            // the list without reopening the file.
                            if (isCorrupted) AddToListOfCorruptedPDFs(file);

                            // closes the document
                            try { pex.Close(null); } catch { }

                            return isCorrupted;
                        }
                    }

                    // Files that were already examined, or that lie outside the folder, count as
                    // not corrupted.
                    return false;
                }
                catch
                { return false; }
            }
        }

        /// <summary>
        /// Scans Pdfium pages in order and returns the 1-based number of the first invalid page. It
        /// returns 0 when all pages pass and -1 when there are no pages or no document. A page is
        /// invalid when its Contents array has a null entry, or when its content draws an XObject
        /// name missing from the page's Resources.
        /// </summary>
        internal int pdfium_CheckInvalidPageContent(IWorkflowActivity activity, PDFEx pex)
        {
            if (pex.PdfiumDoc != null)
            {
                int iPage = 0;
                try
                {
                    // The content stream analysis is on by default and can be switched off with
                    // the r_pdf_content_stream_analysis app setting.
                    bool CheckContentStream = Config.GetAppSetting("r_pdf_content_stream_analysis", true);

                    if (pex.PdfiumDoc.Pages == null || pex.PdfiumDoc.Pages.Count == 0) return -1;

                    int lCounter = 0;

                    // check for missing pages in one of the Contents object
                    foreach (PdfPage p in pex.PdfiumDoc.Pages)
                    {
                        iPage++;

                        lCounter++;
                        // Progress is reported every 100 pages, for example "a.pdf (200/350)", so
                        // long documents show they are still being worked on.
                        if (lCounter == 100 && activity != null)
                        {
                            lCounter = 0;
                            activity.ReportProgress(Path.GetFileName(pex.File) + " (" + iPage.ToString() + "/" + pex.PdfiumDoc.Pages.Count.ToString() + ")", -1, -1);
                        }

                        PdfTypeBase contents = null;
                        if (p.Dictionary.TryGetValue("Contents", out contents))
                        {
                            // Contents may be an indirect reference, so it is resolved before its
                            // type is tested.
                            contents = WorkflowExtension_pdfium_Extender.Resolve(contents);
                            if (contents.Is<PdfTypeArray>())
                            {
                                for (int i = 0; i < contents.As<PdfTypeArray>().Count; i++)
                                {
                                    PdfTypeBase c = contents.As<PdfTypeArray>()[i];
                                    if (c == null || c.Is<PdfTypeNull>())
                                    {
                                        return iPage;
                                    }
                                }
                            }
                        }

                        if (CheckContentStream)
                        {
                            PdfTypeDictionary dictXObjects = null;
                            PdfTypeBase resources = null;

                            if (p.Dictionary.TryGetValue("Resources", out resources))
                            {
                                resources = WorkflowExtension_pdfium_Extender.Resolve(resources);
                                PdfTypeBase xobjects = null;
                                // If Resources is not a dictionary, the cast yields null and the
                                // call throws; the catch below then reports the current page as
                                // invalid.
                                if ((resources as PdfTypeDictionary).TryGetValue("XObject", out xobjects))
                                {
                                    xobjects = WorkflowExtension_pdfium_Extender.Resolve(xobjects);
                                    dictXObjects = xobjects as PdfTypeDictionary;
                                }
                            }

                            if (p.Dictionary.TryGetValue("Contents", out contents))
                            {
                                contents = WorkflowExtension_pdfium_Extender.Resolve(contents);

                                // previous is shared across all streams of one page's Contents
                                // array, so a name at the end of one stream is paired with a "Do"
                                // at the start of the next.
                                PDObject previous = null;

                                if (contents.Is<PdfTypeStream>())
                                {
                                    if (IsInvalidStream(contents, dictXObjects, ref previous))
                                        return iPage;
                                }
                                else if (contents.Is<PdfTypeArray>())
                                {
                                    foreach (PdfTypeBase c in (contents as PdfTypeArray).ToList())
                                    {
                                        if (IsInvalidStream(c, dictXObjects, ref previous))
                                            return iPage;
                                    }
                                }
                            }
                        }
                        // The page is disposed after its checks, so handles for a long document do
                        // not build up.
                        p.Dispose();
                    }

                    if (activity != null)
                    {
                        lCounter = 0;
                        // An empty message clears the progress text once the scan ends.
                        activity.ReportProgress("", -1, -1);
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("{0}: Error checking page {1} content", pex.File, iPage, exc)));
                    // An exception counts as a fault on the page being checked. If it happens
                    // before the first page, iPage is 0 and the document passes.
                    return iPage;
                }

                return 0;
            }
            else if (pex.YappDoc != null)
            {
                // Documents opened only by YAPP use the equivalent YAPP scan.
                return CheckInvalidPageContent(activity, pex.YappDoc);
            }

            return -1;
        }

        /// <summary>
        /// Tokenizes one decoded content stream and returns true on the first "Do" operator whose
        /// preceding name operand is not a key of dictXObjects. A null dictXObjects treats every
        /// such name as missing, and an object that does not resolve to a stream passes. previous
        /// is passed by reference so the pairing carries over into the next stream of the same
        /// page.
        /// </summary>
        private bool IsInvalidStream(PdfTypeBase o, PdfTypeDictionary dictXObjects, ref PDObject previous)
        {
            PdfTypeBase reso = WorkflowExtension_pdfium_Extender.Resolve(o);
            if (!(reso is PdfTypeStream))
                return false;

            byte[] a = (reso as PdfTypeStream).DecodedData;
            PDParser pdp2 = new PDParser(new PDLexer(new Zalvavia.YAPP.Streams.PDMemStream(a)));
            while (true)
            {
                PDObject o1 = pdp2.getObj();
                // The parser signals the end of the stream with an EOF object, which is the only
                // exit of the loop besides a match.
                if (o1.IsEOF())
                {
                    break;
                }

                if (o1.IsCmd("Do") && previous != null && previous.IsName() && (dictXObjects == null || !dictXObjects.ContainsKey(previous.GetName())))
                {
                    return true;
                }

                previous = o1;
            }

            return false;
        }

        /// <summary>
        /// YAPP version of the page scan, with the same two rules. Pages are 0-based here, so page
        /// index 4 is reported as 5, which matches the Pdfium variant's numbering.
        /// </summary>
        internal int CheckInvalidPageContent(IWorkflowActivity activity, PDIDocument pdi)
        {
            try
            {
                bool CheckContentStream = Config.GetAppSetting("r_pdf_content_stream_analysis", true);

                int lCounter = 0;
                int iPage = 0;
                for (int pageNum = 0; pageNum < pdi.PageCount; pageNum++)
                {
                    lCounter++;
                    iPage++;

                    if (lCounter == 100 && activity != null)
                    {
                        lCounter = 0;
                        activity.ReportProgress(Path.GetFileName(pdi.Filename) + " (" + iPage.ToString() + "/" + pdi.PageCount.ToString() + ")", -1, -1);
                    }

                    // get page
                    var page = pdi.GetPage(pageNum);

                    // LookupNF leaves indirect references unresolved, so an entry in the array
                    // that is a null object is caught as it stands.
                    var contentsN = page.GetDict().LookupNF("Contents");
                    if (contentsN.IsArray())
                    {
                        var content_ar = contentsN.GetArray();
                        for (int i = 0; i < content_ar.Length; i++)
                        {
                            if (content_ar.GetNF(i).IsNull())
                            {
                                Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("{0} is corrupted at page {1}", pdi.Filename, pageNum)));
                                return pageNum + 1;
                            }
                        }
                    }

                    if (CheckContentStream)
                    {
                        var resourcesO = page.GetDict().Lookup("Resources");
                        // A missing Resources or XObject entry becomes an empty dictionary, so any
                        // name used by "Do" on that page is treated as undefined.
                        PDDictionary dictResources = resourcesO.IsDict() ? resourcesO.GetDict() : new PDDictionary();

                        var xObjectsO = dictResources.Lookup("XObject");
                        PDDictionary dictXObjects = xObjectsO.IsDict() ? xObjectsO.GetDict() : new PDDictionary();

                        PDObject previous = null;

                        foreach (var o in page.GetContentObjects())
                        {
                            if (o.IsCmd("Do") && previous != null && previous.IsName() && !dictXObjects.Contains(previous.GetName()))
                            {
                                Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("{0} is corrupted at page {1}", pdi.Filename, pageNum)));
                                return pageNum + 1;
                            }

                            previous = o;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Unlike the Pdfium variant, an exception here is logged and yields 0, so the
                // document passes.
                Logger.Error(new Action<FormatMessageHandler>(handler => handler.Invoke("{0}: Error checking page content", pdi.Filename)), exc);
            }

            return 0;
        }

        /// <summary>
        /// Comparison for sorting LinkInfo items: null items sort first, two nulls are equal, and
        /// other items are ordered by a culture-sensitive CompareTo on FullTargetPath.
        /// </summary>
        private static int Sort_LinkInfo(LinkInfo item1, LinkInfo item2)
        {
            if (item1 == null)
            {
                // item1 is null: equal if item2 is null too, otherwise item1 < item2
                if (item2 == null) return 0;
                return -1; //item1 could be compared as < item2
            }
            else
            {
                // item1 is not null...
                if (item2 == null)
                {
                    return 1; //item1 could be compared as > item2
                }
                else
                {
                    // ...and item2 is not null either so compare the values
                    return item1.FullTargetPath.CompareTo(item2.FullTargetPath);
                }
            }
        }

        /// <summary>
        /// Check former PDF validation results: if PDF failed before skip it
        /// </summary>
        /// <param name="file">the pdf file to be checked</param>
        public bool pdfium_CheckPreviousPDFValidationResults(IWorkflowActivity activity, string file)
        {
            // Check for flag if BaselineOptimization is activated
            if (!_runtimeData.Get<bool>("r_baseline_optimization_enabled", false)) return false;

            // The previous run's cache is an XML document of item elements, keyed by the file path
            // plus a suffix.
            XmlDocument xmlDoc = _runtimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null);
            if (xmlDoc == null) return false;

            bool bSkip = false;
            try
            {
                // The key is placed inside single quotes in the XPath expressions below.
                string sKey = XmlHelper.MakeStringXmlCompliant(file);
                sKey = XmlHelper.ReplaceNonXmlCharsEx(file);

                #region [ test if PDF must not be examined ]
                XmlNode node = xmlDoc.SelectSingleNode(string.Format("//item[@key='{0}/PDF']", sKey));
                // Skipping requires the cached "/PDF" value to equal the file's last write time in
                // sortable "s" format, such as yyyy-MM-ddTHH:mm:ss. Any change to the file
                // therefore forces a new examination.
                if (node != null && node.InnerText.Equals(new FileInfo(file).LastWriteTime.ToString("s"))) bSkip = true;

                XmlNode nodeFindings = xmlDoc.SelectSingleNode(string.Format("//item[@key='{0}/PDF$']", sKey));
                // A "/PDF$" entry means the earlier run stored findings, and that prevents
                // skipping.
                bSkip = bSkip && nodeFindings == null;
                #endregion

                #region [ reports
                #region [ reports without findings ]
                // If either setting is false, an earlier "/PDF?" entry also prevents skipping.
                // Otherwise that entry is copied into the new cache, so its result is kept for the
                // next run.
                if (!Config.GetAppSetting("r_baseline_optimization_skip_pdf_with_findings_if_unchanged", true) || !_runtimeData.Get<bool>("r_baseline_optimization_skip_pdf_with_findings_if_unchanged", true))
                {
                    // default is {0}/PDF?
                    nodeFindings = xmlDoc.SelectSingleNode(string.Format("//item[@key='{0}/PDF?']", sKey));
                    bSkip = bSkip && nodeFindings == null;
                }
                else
                {
                    // transfer old results into new results
                    nodeFindings = xmlDoc.SelectSingleNode(string.Format("//item[@key='{0}/PDF?']", sKey));
                    if (nodeFindings != null)
                    {
                        Extension.OutBaselinOptimizationCache("append", file + "/PDF?", nodeFindings.InnerText);
                    }
                }
                #endregion

                #region [ output to skipped items (findings will be outputted next time) ]
                // When r_baseline_optimization_show_skipped is set, a "/PDF!" entry with the text
                // "skipped" is written for each skipped file.
                if (bSkip && _runtimeData.Get("r_baseline_optimization_show_skipped", false))
                {
                    Extension.OutBaselinOptimizationCache("append", file + "/PDF!", "skipped");
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Error("Error in CheckPreviousPDFValidationResults - file cannot be skipped", ex);
                // Any error while reading the cache means the file is examined again, not skipped.
                bSkip = false;
            }

            return bSkip;
        }

		#endregion

		#endregion
	}
}
