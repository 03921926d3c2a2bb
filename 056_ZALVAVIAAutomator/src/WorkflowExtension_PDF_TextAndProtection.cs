/*
 * Workflow actions for PDF files: one extracts text through an IFilter-based reader, either as a
 * leading prefix or as random excerpts, and the other two inspect an opened document for reference
 * XObjects or for protection settings. Every exported action reads its parameters from the
 * implementation chosen by GetActionParamsIndex and sets or resets its output variables. It then
 * leaves early for ignored or non-.pdf files. The two checks open the file through LoadPDFDocument
 * and hand the whole action to the pdfium extension when that returns a PDFEx. Private helpers
 * read catalog entries such as page layout, open action, page mode, outlines, XFA datasets and
 * permissions through the document navigator. Results go to workflow variables and findings, and
 * failures go through Extension.HandleError.
 */
using Common.Logging;
using IFilterTextReader;
using Zalvavia.YAPP;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALVAVIA.Automator.Globals;
using Patagames.Pdf.Net;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using System.Xml;
using System.Text;

namespace ZALVAVIA.Automator
{
   public partial class WorkflowExtension_PDF
   {
      /// <summary>
      /// Reads up to text_length characters (5000 by default) from the file, either as one leading
      /// block or as random excerpts. It stores the text, writes it to a file and stores the
      /// character count, each only if that output is named. If fewer characters are found than
      /// requested, it reports a shortfall. The success variable is set to true before any check.
      /// The ignored branch sets it to false itself, and the other failures go through HandleError.
      /// </summary>
      [Export("MethodExport")]
      [WorkflowExtensionExport(Id = "{B29F934E-2432-4402-B5A8-18825FB534DA}",
        Category = "PDF",
        Subject = "Misc",
        Check = "Extract Text",
        Parameters = "pdf,ignore_file_list,show_ignored,text_length,random_selection,random_text_min_length,random_text_max_length,report_error,save_text_to_var,save_text_to_file,save_error_to,save_success_to,save_char_count_to,warn_if_less_chars_found",
        LicKey = "PDF")]
      public void ExtractPDFText(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
      {

         // N selects which implementation of the activity supplies the parameters. Each GetParam
         // call below looks in A together with modParams.
         int N = Extension.GetActionParamsIndex(activity, modParams);
         Dictionary<string, ActionParam> A = activity.Implementations[N].ActionParameters;

         string file = Extension.GetParamResolved(P_PDF, A, modParams, false);
         string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, A, modParams);

         bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", A, modParams, "false"));

         bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", A, modParams, "false"));

         bool warnIfLessCharsFound = Misc.BoolFromString(Extension.GetParam("warn_if_less_chars_found", A, modParams, "false"));

         // A missing or non-numeric value falls back to the default. The same rule applies to the
         // two excerpt bounds below.
         if (!int.TryParse(Extension.GetParamResolved("text_length", A, modParams, false), out int requestedTextLength))
         {
            requestedTextLength = 5000;
         }

         bool randomSelection = Misc.BoolFromString(Extension.GetParam("random_selection", A, modParams, "false"));

         // The excerpt bounds matter only when random_selection is on, and only then are they
         // checked against each other.
         if (!int.TryParse(Extension.GetParamResolved("random_text_max_length", A, modParams, false), out int textMaxLength))
         {
            textMaxLength = 250;
         }

         if (!int.TryParse(Extension.GetParamResolved("random_text_min_length", A, modParams, false), out int textMinLength))
         {
            textMinLength = 40;
         }

         string textVarName = Extension.GetParamResolved("save_text_to_var", A, modParams, false);
         string textFileName = Extension.GetParamResolved("save_text_to_file", A, modParams, false);

         string errorVarName = Extension.GetParamResolved("save_error_to", A, modParams, false);
         string successVarName = Extension.GetParamResolved("save_success_to", A, modParams, false);

         string charCountVarName = Extension.GetParamResolved("save_char_count_to", A, modParams, false);

         if ((!string.IsNullOrWhiteSpace(successVarName)))
            Extension.SetVariable(successVarName, true);

         // This stops an inverted range before the file is touched, so that the excerpt planning
         // below never calls Next with a lower bound above its upper bound.
         if (randomSelection && textMinLength > textMaxLength)
         {
            Extension.HandleError(activity, N, successVarName, errorVarName, reportError,
                I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_max_smalller_than_min", "The maximum length of random excerpts cannot be smaller than the minimum length."),
                null);
            return;
         }

         // The ignore list is consulted first. Because of the short-circuit, the case-insensitive
         // ".pdf" test runs only for files that are not ignored.
         if (IgnoreThisDocument(activity, N, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
         {

            // This path writes the success and error variables directly instead of calling
            // HandleError, so no report is raised for a skipped file.
            if ((!string.IsNullOrWhiteSpace(successVarName)))
               Extension.SetVariable(successVarName, false);

            if ((!string.IsNullOrWhiteSpace(errorVarName)))
               Extension.SetVariable(errorVarName, string.Format(I18N.L10NEx("i18n_txt_rpt_pdf_ignored_or_no_pdf", "The file \"{0}\" was ignored or is no PDF"), file));

            return;
         }

         Logger.Info(handler => handler("Starting extraction from \"{0}\".", file));

         // The timing covers the extraction, the variable writes and the file write, and is logged
         // at the end.
         var extractionTimer = new Stopwatch();
         extractionTimer.Start();

         int readChars;
         string filterReaderText;
         try
         {
            // Double-checked locking creates the shared _job once and adds the current process
            // handle to it. The outer test skips the lock once the job exists. The inner test
            // keeps two threads that both saw null from each creating a job.
            if (_job == null)
               lock (ThisLock)
               {
                  if (_job == null)
                  {
                     _job = new Job();
                     _job.AddProcess(Process.GetCurrentProcess().Handle);
                  }
               }

            // The reader is disposed when the block ends. Any exception from opening or reading
            // lands in the catch below and ends the action.
            using (var fr = new FilterReader(file, "", false, false, true, FilterReaderTimeout.NoTimeout, -1))
            {
               if (!randomSelection)
               {

                  // A single Read fills at most requestedTextLength characters. Only the filled
                  // part becomes the text, so a short document gives a shorter string.
                  var buffer = new char[requestedTextLength];
                  readChars = fr.Read(buffer, 0, requestedTextLength);

                  filterReaderText = new string(buffer, 0, readChars);

               }
               else
               {
                  // Plans the excerpts before reading. Each clip is a gap of skipped characters
                  // followed by a text length, both drawn from [min, max], and the last length is
                  // cut to what is still needed. Example with requested 100, min 40 and max 50:
                  // (gap 45, len 42), then (40, 48), then (50, len drawn 44 but cut to 10). That
                  // gives clip lengths summing to 100 and totalClipLength 235.
                  var prng = new Random();

                  int totalClipLength = 0, accLength = 0;
                  var clipList = new List<(int startpos, int length)>();

                  while (accLength < requestedTextLength)
                  {

                     int extraStartPos = prng.Next(textMinLength, textMaxLength + 1);
                     totalClipLength += extraStartPos;

                     int remainingLength = requestedTextLength - accLength;
                     // Math.Max(1, ...) keeps every clip at least one character long. Without it,
                     // min = max = 0 would never raise accLength and the loop would not end.
                     int newTextClipLength = Math.Max(1, prng.Next(textMinLength, textMaxLength + 1));

                     if (newTextClipLength > remainingLength)
                        newTextClipLength = remainingLength;

                     accLength += newTextClipLength;
                     totalClipLength += newTextClipLength;

                     clipList.Add((extraStartPos, newTextClipLength));

                  }

                  // The whole span, gaps included, is read in one call, so the slicing below works
                  // on a single buffer.
                  var buffer = new char[totalClipLength];
                  readChars = fr.Read(buffer, 0, totalClipLength);

                  // The full span was read. Each gap is skipped and each clip copied, so the
                  // result is exactly requestedTextLength long. For the example above it copies
                  // buffer[45..86], [127..174] and [225..234].
                  if (readChars == totalClipLength)
                  {
                     var clippedText = new System.Text.StringBuilder(requestedTextLength);

                     int totalClipOffset = 0;

                     foreach (var clip in clipList)
                     {
                        totalClipOffset += clip.startpos;

                        clippedText.Append(buffer, totalClipOffset, clip.length);

                        totalClipOffset += clip.length;
                     }

                     filterReaderText = clippedText.ToString();
                  }
                  else if (readChars <= requestedTextLength)
                  {
                     // The document holds no more than the requested amount, so everything read is
                     // returned without excerpting.
                     filterReaderText = new string(buffer, 0, readChars);

                  }
                  else
                  {
                     // More than requested but less than the full span was read. Only the slack,
                     // readChars minus requested, is spread as gaps. Each gap is drawn from the
                     // slack still left, so offsets plus the remaining clip lengths never pass
                     // readChars. Example: readChars 150 and requested 100 give a slack of 50. If
                     // the first gap takes 30, later gaps share the remaining 20.
                     var clippedText = new StringBuilder(requestedTextLength);

                     int totalCLipSpace = readChars - requestedTextLength;
                     int totalClipOffset = 0;
                     foreach (var clip in clipList)
                     {
                        // Next(0, slack + 1) may return the whole remaining slack, which leaves
                        // zero-width gaps for all later clips.
                        int clipStartSpace = prng.Next(0, totalCLipSpace + 1);

                        totalClipOffset += clipStartSpace;
                        totalCLipSpace -= clipStartSpace;

                        clippedText.Append(buffer, totalClipOffset, clip.length);

                        totalClipOffset += clip.length;
                     }

                     filterReaderText = clippedText.ToString();
                  }
               }

            }
         }
         catch (Exception ex)
         {
            // Any failure from job setup, the reader or the slicing ends the action here. None of
            // the text, file or count outputs has been written yet.
            Extension.HandleError(activity, N, successVarName, errorVarName, reportError,
                I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_no_text_extracted", "Unable to extract any Text from file \"{0}\"", file),
                ex);
            return;
         }

         // In random mode the read count includes the skipped gaps, so the count is reset to the
         // length of the text actually kept.
         readChars = filterReaderText.Length;

         if ((!string.IsNullOrWhiteSpace(textVarName)))
            Extension.SetVariable(textVarName, filterReaderText);

         // A write failure returns at once, which skips the count variable, the shortfall report
         // and the timing log. The text variable has already been set by then.
         if ((!string.IsNullOrWhiteSpace(textFileName)))
         {
            try
            {
               File.WriteAllText(textFileName, filterReaderText);
            }
            catch (Exception ex)
            {

               Extension.HandleError(activity, N, successVarName, errorVarName, reportError,
                   I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_can_not_write_to_file", "Error writing to file \"{0}\"", textFileName),
                   ex);
               return;
            }
         }

         if ((!string.IsNullOrWhiteSpace(charCountVarName)))
            Extension.SetVariable(charCountVarName, readChars);

         // The shortfall goes through HandleError with warnIfLessCharsFound as its report flag
         // instead of report_error. No return follows, so the timing log still runs.
         if (readChars < requestedTextLength)
         {
            Extension.HandleError(activity, N, successVarName, errorVarName, warnIfLessCharsFound,
                I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_less_chars_found",
                    "Unable to extract the requested amount of text from file \"{0}\". Extracted {1} of {2} characters",
                    file, readChars.ToString(), requestedTextLength.ToString()),
                null);
         }

         extractionTimer.Stop();
         Logger.Info(handler => handler("Finished extracting Text from \"{0}\". Extracted {1} of {2} requested chars in {3}",
             file, readChars, requestedTextLength, extractionTimer.Elapsed));

         return;
      }

      /// <summary>
      /// Finds the pages whose XObject resources contain a stream with a Ref entry and reports
      /// their 1-based numbers, comma-joined, in save_result_to and in a finding. Success is stored
      /// as the string "true" or "false". In test mode the action stops after the ignore check
      /// without opening the document.
      /// </summary>
      [Export("MethodExport")]
      [WorkflowExtensionExport(Id = "{44BBE602-6CB5-4E30-9309-2AC44DDFB5E1}",
        Category = "PDF",
        Subject = "Misc",
        Check = "Check for Reference XObjects (aka Form XObjects)",
        Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
        LicKey = "PDF")]
      public void CheckForReferenceXObjects(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
      {
         int N = Extension.GetActionParamsIndex(activity, modParams);
         Dictionary<string, ActionParam> A = activity.Implementations[N].ActionParameters;

         string file = Extension.GetParamResolved(P_PDF, A, modParams, false);
         string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, A, modParams);

         bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", A, modParams, "false"));

         bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", A, modParams, false, "false"));

         string saveSuccessVarName = Extension.GetParamResolved("save_success_to", A, modParams, false, "").Trim();
         string saveErrorVarName = Extension.GetParamResolved("save_error_to", A, modParams, false, "").Trim();
         string saveResultVarName = Extension.GetParamResolved("save_result_to", A, modParams, false, "").Trim();

         string reportText = Extension.GetParamResolved("report_text", A, modParams, false, "").Trim();

         // The outputs are reset before any early return, so a previous run's values never survive
         // a skipped or failed check.
         if (!string.IsNullOrEmpty(saveErrorVarName)) Extension.SetVariable(saveErrorVarName, "");
         if (!string.IsNullOrEmpty(saveResultVarName)) Extension.SetVariable(saveResultVarName, "");

         if (!string.IsNullOrEmpty(saveSuccessVarName)) Extension.SetVariable(saveSuccessVarName, "true");

         if (IgnoreThisDocument(activity, N, file, ignoreFileList, showIgnored)
             || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
         {

            // Ignored or non-PDF files only flip success to "false". The error variable stays
            // empty.
            if (!string.IsNullOrEmpty(saveSuccessVarName)) Extension.SetVariable(saveSuccessVarName, "false");

            return;
         }

         if (activity.IsTest)
         {
            return;
         }

         // This flag is passed by reference, and the value LoadPDFDocument leaves in it decides
         // whether the document is closed at the end.
         bool createdInThisFunction = false;

         object doc = LoadPDFDocument(file, modParams, ref createdInThisFunction, true);

         if (doc == null)
         {
            // An unopenable document is reported with !hideFindings as the report flag and no
            // error variable name. The error text is then stored separately below.
            Extension.HandleError(activity, N, saveSuccessVarName, "", !hideFindings,
                I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                file);
            if (!string.IsNullOrEmpty(saveErrorVarName)) Extension.SetVariable(saveErrorVarName, "Could not open document");
            return;
         }

         // LoadPDFDocument can return this sentinel string instead of a document. It is handled
         // silently, without a finding.
         if (doc is string && (doc as string).Equals("file not found"))
         {
            if (!string.IsNullOrEmpty(saveSuccessVarName)) Extension.SetVariable(saveSuccessVarName, "false");
            if (!string.IsNullOrEmpty(saveErrorVarName)) Extension.SetVariable(saveErrorVarName, "Could not open document");
            return;
         }

         if (doc is PDFEx)
         {
            // The pdfium extension receives the same activity and parameters and performs the
            // whole check itself.
            _pdfiumExtension.pdfium_CheckForReferenceXObjects(activity, modParams);
            return;
         }

         var pdf = (PDIDocument)doc;

         var inputPDF = pdf;

         var pages = new List<string>();

         // Page indices are 0-based here and stored 1-based. For example, hits on indices 0 and 3
         // give "1,4". An exception on one page is logged and that page skipped, so the remaining
         // pages are still checked.
         for (int i = 0; i < inputPDF.PageCount; i++)
         {
            try
            {
               var page = inputPDF.GetPage(i);

               var hasxref = CheckForXRef(page);

               if (hasxref)
               {
                  pages.Add((i + 1).ToString());
               }

            }
            catch (Exception ex)
            {
               Logger.Error("Error checking page " + i.ToString(), ex);
            }
         }

         if (pages.Count > 0)
         {
            if (!string.IsNullOrEmpty(saveResultVarName))
            {
               Extension.SetVariable(saveResultVarName, string.Join(",", pages));
               // report_text is resolved a second time, after the result variable has been
               // written. This happens only when a result variable is named.
               reportText = Extension.GetParamResolved("report_text", A, modParams, false, "").Trim();
            }

            // At most one finding is raised. It carries either the file and page list or the
            // custom report text.
            if (!hideFindings && string.IsNullOrEmpty(reportText))
               Extension.Finding(activity, N, "Reference XObjects found", false, file, string.Join(",", pages));

            if (!hideFindings && !string.IsNullOrEmpty(reportText))
               Extension.Finding(activity, N, "Reference XObjects found", false, reportText);
         }

         try
         {
            // Errors while closing are swallowed so they cannot turn a finished check into a
            // failure.
            if (createdInThisFunction) pdf.Close();
         }
         catch
         {
         }
      }

      /// <summary>
      /// Returns a concatenation of tags: "[layout]" for an unwanted page layout or open action,
      /// and one of two outline tags for a mismatch between bookmarks and PageMode. It returns an
      /// empty string when none apply. An exception is logged, and the findings gathered so far are
      /// returned.
      /// </summary>
      private string CheckMagnificationAndPageLayout(PDIDocument inputPDF, string docFullName, bool allowSinglePageLayout, bool checkforJavaScript = false)
      {
         string findings = "";
         try
         {
            var pl = inputPDF.Navigator.GetObject("/Catalog/PageLayout");
            bool ok_pagelayout = false;
            // The layout passes when the catalog has no PageLayout, or when it is SinglePage and
            // allowSinglePageLayout is set.
            if (!allowSinglePageLayout) ok_pagelayout = pl.IsNull();
            else ok_pagelayout = pl.IsNull() || pl.IsName("SinglePage");

            if (pl.IsNull())
            {
               pl = inputPDF.Navigator.GetObject("/Catalog/ViewerPreferences/PageLayout");
               if (!allowSinglePageLayout) ok_pagelayout |= pl.IsNull();
               else ok_pagelayout |= pl.IsNull() || pl.IsName("SinglePage");
            }

            // The open action passes when it is absent. As a dictionary, its D entry must be
            // absent or a five-element destination whose index 4 is null or 0. A bare array
            // follows the same index-4 rule. Any other object fails. In an /XYZ destination [page
            // /XYZ left top zoom], index 4 is the zoom, so [p /XYZ 0 792 0] passes and [p /XYZ 0
            // 792 1.5] fails.
            bool ok_openaction = true;
            var oa = inputPDF.Navigator.GetObject("/Catalog/OpenAction");
            if (oa.IsDict())
            {
               var oadict = oa.GetDict().Lookup("D");
               ok_openaction = oadict.IsArray(5);
               if (ok_openaction)
               {
                  var x = oadict.GetArray().Get(4);
                  ok_openaction = x.IsNull() || (x.IsNum() && x.GetNum() == 0);
               }
               else
               {
                  if (oadict == null || oadict.IsNull()) ok_openaction = true;
               }
            }
            else if (oa.IsArray(5))
            {
               var x = oa.GetArray().Get(4);
               ok_openaction = x.IsNull() || (x.IsNum() && x.GetNum() == 0);
            }
            else if (!oa.IsNull())
            {
               ok_openaction = false;
            }

            // The single & makes the JavaScript name tree lookup run in every case. Its presence
            // counts against the open action only when checkforJavaScript is set.
            if (!inputPDF.Navigator.GetObject("/Catalog/Names/JavaScript").IsNull() & checkforJavaScript)
            {
               ok_openaction = false;
            }

            if (ok_pagelayout == false || ok_openaction == false)
            {
               findings += "[layout]";
            }

            if (inputPDF != null)
            {
               if (inputPDF.HasOutline())
               {
                  if (!inputPDF.Navigator.GetObject("/Catalog/PageMode").IsName("UseOutlines"))
                  {
                     findings += "[bookmarks_but_pane_not_visible]";
                  }
               }
               else
               {
                  // The "[no_bookmarks_but_pane_visible]" tag is withheld only for encrypted
                  // documents whose catalog text still mentions /Outlines.
                  if (inputPDF.Navigator.GetObject("/Catalog/PageMode").IsName("UseOutlines"))
                  {
                     // Is the pdf encrypted ?
                     if (!inputPDF.Encrypted || !(inputPDF.Navigator.GetObject("/Catalog")).ToString().Contains("/Outlines"))
                        findings += "[no_bookmarks_but_pane_visible]";
                  }
               }
            }
         }

         catch (Exception ex)
         {

            Logger.Error(ex.Message + ((ex.InnerException != null) ? ex.InnerException.Message : ""));
         }

         return findings;
      }

      /// <summary>
      /// Returns the raw string forms of the page layout, the open action and PageMode under
      /// "layout", "openaction" and "navigationtab", with "null" for a missing layout or open
      /// action. The keys are added after the first lookup, so an exception there returns an empty
      /// dictionary. A later exception leaves the values set so far.
      /// </summary>
      private Dictionary<string, string> GetMagnificationAndPageLayout(PDIDocument inputPDF)
      {
         Dictionary<string, string> resultDict = new Dictionary<string, string>();
         try
         {
            var pl = inputPDF.Navigator.GetObject("/Catalog/PageLayout");
            resultDict.Add("layout", "");
            resultDict.Add("openaction", "");
            resultDict.Add("navigationtab", "");
            resultDict["layout"] = "null";

            if (pl.IsNull())
            {
               pl = inputPDF.Navigator.GetObject("/Catalog/ViewerPreferences/PageLayout");
               if (!pl.IsNull())
                  resultDict["layout"] = pl.ToString();
            }
            else
            {
               resultDict["layout"] = pl.ToString();
            }

            resultDict["openaction"] = "null";
            var oa = inputPDF.Navigator.GetObject("/Catalog/OpenAction");

            if (oa.IsDict())
            {
               // A dictionary open action is recorded only when its D entry is an array. Otherwise
               // "openaction" stays "null".
               var oadict = oa.GetDict().Lookup("D");
               if (oadict.IsArray())
               {
                  resultDict["openaction"] = oadict.ToString();
               }

            }
            else if (oa.IsArray())
            {
               resultDict["openaction"] = oa.ToString();
            }
            else if (!oa.IsNull())
            {
               resultDict["openaction"] = oa.ToString();
            }

            resultDict["navigationtab"] = inputPDF.Navigator.GetObject("/Catalog/PageMode").ToString();
         }

         catch (Exception ex)
         {

            Logger.Error(ex.Message + ((ex.InnerException != null) ? ex.InnerException.Message : ""));
         }
         return resultDict;
      }

      /// <summary>
      /// Returns the XFA datasets of the AcroForm as text, or null when there is no AcroForm
      /// dictionary, no datasets part or a parse failure. The bytes are decoded as ASCII, so any
      /// non-ASCII byte becomes '?'.
      /// </summary>
      public static string XfaDataSet(PDIDocument pdf)
      {
         var acroFormObject = pdf.Navigator.GetObject("/Catalog/AcroForm");
         if (!acroFormObject.IsDict()) return null;
         var acroForm = acroFormObject.GetDict();

         // Find the required Dictionary 
         var XFAObject = acroForm.Lookup("XFA");

         if (XFAObject.IsArray())
         {
            // The XFA array holds name and stream pairs. The loop stops one short of the end so
            // that i + 1 always names an element. A datasets name followed by a non-stream returns
            // null.
            for (int i = 0; i < XFAObject.GetArray().Length - 1; i++)
            {
               var test = XFAObject.GetArray().Get(i);
               if (!test.IsString() || test.GetString() != "datasets") continue;

               var dataObj = XFAObject.GetArray().Get(i + 1);
               if (!dataObj.IsStream()) return null;

               byte[] buffer = new byte[] { };
               dataObj.GetStream().GetData(ref buffer, 0);
               var name = Encoding.ASCII.GetString(buffer, 0, buffer.Length);
               return name;
            }
         }
         else if (XFAObject.IsStream())
         {
            byte[] buffer = new byte[] { };
            XFAObject.GetStream().GetData(ref buffer, 0);
            var name = Encoding.ASCII.GetString(buffer, 0, buffer.Length);

            try
            {
               XmlDocument xmlConfigDoc = new XmlDocument();
               // With no XmlResolver, no external DTDs or entities referenced by the packet are
               // fetched while loading.
               xmlConfigDoc.XmlResolver = null;
               xmlConfigDoc.LoadXml(name);

               var nsm = new XmlNamespaceManager(xmlConfigDoc.NameTable);
               XmlHelper.SetNamespaces(nsm, xmlConfigDoc);

               try
               {
                  // The xfa prefix is registered only when the document did not already declare
                  // it, so the XPath below always has a binding for it.
                  if (nsm.LookupNamespace("xfa") == null)
                     nsm.AddNamespace("xfa", "http://www.xfa.org/schema/xfa-data/1.0/");
               }
               catch
               {
               }

               // If no datasets element exists, SelectSingleNode yields null and reading OuterXml
               // throws. The catch below turns that into a null result.
               return xmlConfigDoc.SelectSingleNode("//xfa:datasets", nsm).OuterXml;
            }

            catch (Exception ex)
            {
               Logger.Error("Error getting XFA content stream", ex);
               return null;
            }
         }

         return null;
      }

      /// <summary>
      /// Looks through the page's Resources/XObject entry. Of the objects GetDepending returns for
      /// it, only streams are checked. A stream dictionary with a Ref entry marks a reference
      /// XObject. Exceptions from pages without these entries reach the caller, which logs them per
      /// page.
      /// </summary>
      private bool CheckForXRef(PDIPage page)
      {
         var reso = ((PDObject)page).GetDict().Lookup("Resources");
         var resdict = reso.GetDict().Lookup("XObject");
         var y = resdict.GetDepending().Where(o => o.IsStream()).ToArray();
         foreach (var s in y)
         {
            PDObject x = s.GetStream().GetDict();
            if (!x.GetDict().Lookup("Ref").IsNull()) return true; // it's an xref!
         }
         return false;
      }

      /// <summary>
      /// Checks the document's permissions, encryption, owner password and, optionally, open
      /// password against the flags parsed from check_mode. It collects localized texts for each
      /// hit into the result variable and one finding. Ignored files, test runs and the
      /// file-not-found sentinel return silently. A check_mode that does not parse closes the
      /// document and returns with no output.
      /// </summary>
      [Export("MethodExport")]
      [WorkflowExtensionExport(Id = "{565E82BF-6889-4684-BE4F-F128A3683A12}",
        Category = "PDF",
        Subject = "Protection",
        Check = "Analyze all protection types",
        Parameters = "pdf,ignore_file_list,check_mode,show_ignored,hide_findings,save_result_to,report_text",
        LicKey = "PDF")]
      public void CheckProtection(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
      {
         int N = Extension.GetActionParamsIndex(activity, modParams);
         Dictionary<string, ActionParam> A = activity.Implementations[N].ActionParameters;

         string file = Extension.GetParamResolved(P_PDF, A, modParams, false);
         string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, A, modParams);

         string checkmode = Extension.GetParamResolved("check_mode", A, modParams, false);

         bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", A, modParams, "false"));
         bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", A, modParams, false, "false"));

         string saveResultVarName = Extension.GetParamResolved("save_result_to", A, modParams, false, "").Trim();
         string reportText = Extension.GetParamResolved("report_text", A, modParams, false, "").Trim();

         // Only the result variable exists for this action. It is cleared first so an early return
         // leaves it empty.
         if (!string.IsNullOrEmpty(saveResultVarName)) Extension.SetVariable(saveResultVarName, "");

         if (IgnoreThisDocument(activity, N, file, ignoreFileList, showIgnored)
             || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
         {
            return;
         }

         if (activity.IsTest)
         {
            return;
         }

         bool createdInThisFunction = true;

         object document = LoadPDFDocument(file, modParams, ref createdInThisFunction, true);

         if (document == null)
         {
            Extension.HandleError(activity, N, "", "", !hideFindings,
                I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                file);
            return;
         }

         if (document is string && (document as string).Equals("file not found"))
         {
            return;
         }

         if (document is PDFEx)
         {
            _pdfiumExtension.pdfium_CheckProtection(activity, modParams);
            return;
         }

         PDIDocument pdfObject = (PDIDocument)document;

         bool isUserPasswordSet = false;

         var perms = GetProtectionDetailsPDF(pdfObject, out isUserPasswordSet);

         CheckMode checkModeEnum = CheckMode.notset;

         // Enum.TryParse also accepts a comma-separated list of names and ORs them together, so
         // one parameter can request several checks.
         if (!Enum.TryParse<CheckMode>(checkmode, out checkModeEnum))
         {
            try
            {
               if (createdInThisFunction) pdfObject.Close();
            }
            catch { }

            return;
         }

         string doc_results = "";

         //EXTRA: isUserPasswordSet
         if (isUserPasswordSet && (checkModeEnum & CheckMode.cannot_open) != CheckMode.notset)
         {
            var pdfExObject = pdfium_TryLoadPDF(file);
            if (pdfExObject.IsUserPasswordSet || pdfExObject.IsSecurityException)
            {
               // doc_results is filled only when a result variable is named. The finding itself
               // does not depend on that.
               if (!string.IsNullOrEmpty(saveResultVarName)) doc_results = "[Open Password]";
               if (!hideFindings && string.IsNullOrEmpty(reportText))
                  Extension.FindingPDF(activity, N, file,
                      I18N.AddWrapper("i18n_txt_rpt_pdf_document_requires_password"),
                      false, file);
               if (!hideFindings && !string.IsNullOrEmpty(reportText))
                  Extension.FindingPDF(activity, N, file,
                      I18N.AddWrapper("i18n_txt_rpt_pdf_document_requires_password"),
                      false, reportText);
            }
            pdfExObject.Close(null);
         }

         //PERMISSIONS: Do they grant enough rights?

         string protectionText = "";

         // Each check adds its text when its mode bit is requested and the matching permission bit
         // is clear. Printing counts as denied only when both Print and PrintHighRes are clear.
         if ((checkModeEnum & CheckMode.no_print) != CheckMode.notset && (perms & UserAccessPermissions.Print) == 0
              && (perms & UserAccessPermissions.PrintHighRes) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_printing");

         if ((checkModeEnum & CheckMode.no_commenting) != CheckMode.notset
             && (perms & UserAccessPermissions.ModifyAnnotations) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_commenting");

         if ((checkModeEnum & CheckMode.no_copy_content) != CheckMode.notset && (perms & UserAccessPermissions.ExtractTextAndGraphics) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_copycontent");

         if ((checkModeEnum & CheckMode.no_assembly) != CheckMode.notset && (perms & UserAccessPermissions.DocumentAssembly) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_assemble_document");

         if ((checkModeEnum & CheckMode.no_modify_content) != CheckMode.notset &&
             (perms & UserAccessPermissions.ModifyContents) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_modifycontent");

         if ((checkModeEnum & CheckMode.no_field_fill_and_sign) != CheckMode.notset && (perms & UserAccessPermissions.FillIn) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_fillandsign");

         if ((checkModeEnum & CheckMode.no_accessibility) != CheckMode.notset && (perms & UserAccessPermissions.Extract) == 0)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_denies_accessibility");

         if ((checkModeEnum & CheckMode.encrypted) != CheckMode.notset && pdfObject.Encrypted)
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_is_encrypted");

         if ((checkModeEnum & CheckMode.owner_password) != CheckMode.notset && pdfObject.IsOwnerPasswordSet)
         {
            protectionText += I18N.L10N("i18n_txt_rpt_pdf_document_has_ownerpw");
         }

         // The stored result is the open-password tag, if any, followed by the permission texts.
         if (!string.IsNullOrEmpty(saveResultVarName))
         {
            doc_results += protectionText;
            Extension.SetVariable(saveResultVarName, doc_results);
         }

         // These findings need at least one permission text. An open-password hit alone was
         // already reported above.
         if (!string.IsNullOrEmpty(protectionText) && !hideFindings && string.IsNullOrEmpty(reportText))
            Extension.FindingPDF(activity, N, file,
                I18N.AddWrapper("i18n_txt_rpt_pdf_protection_found"),
                false, file, protectionText);

         if (!string.IsNullOrEmpty(protectionText) && !hideFindings && !string.IsNullOrEmpty(reportText))
            Extension.FindingPDF(activity, N, file,
                I18N.AddWrapper("i18n_txt_rpt_pdf_protection_found"),
                false, reportText);

         try
         {
            if (createdInThisFunction) pdfObject.Close();
         }
         catch
         {
         }
      }

      /// <summary>
      /// Returns the document's permission flags and reports through the out parameter whether a
      /// user password is set. A null document or an exception gives UNKNOWN. If reading the
      /// permissions throws after the password flag was read, the flag keeps that value.
      /// </summary>
      private UserAccessPermissions GetProtectionDetailsPDF(PDIDocument pdi, out bool isUserPasswordSet)
      {
         isUserPasswordSet = false;

         if (pdi == null)
         {
            isUserPasswordSet = false;
            return UserAccessPermissions.UNKNOWN;
         }

         try
         {
            isUserPasswordSet = pdi.IsUserPasswordSet;
            return pdi.UserAccessPermissions;
         }
         catch { return UserAccessPermissions.UNKNOWN; }
      }

      /// <summary>
      /// Opens the file with pdfium and turns load failures into flags on the returned PDFEx
      /// instead of exceptions. A wrong password sets IsUserPasswordSet. An unsupported security
      /// scheme sets IsSecurityException and lists the file as corrupted. Any other error also
      /// lists the file as corrupted and logs it. In every failure case PdfiumDoc is left unset.
      /// </summary>
      private PDFEx pdfium_TryLoadPDF(string file, Dictionary<string, ActionParam> modParams = null)
      {
         PDFEx result = new PDFEx();
         try
         {
            result.IsUserPasswordSet = false;
            result.File = file;
            result.PdfiumDoc = PdfDocument.Load(file, result.Forms);
            Logger.Info(handler => handler("Opened PDFIUM (protection, YAPP): {0}", file));
         }
         catch (Patagames.Pdf.Net.Exceptions.InvalidPasswordException)
         {
            result.File = file;
            result.IsUserPasswordSet = true;
         }

         catch (Patagames.Pdf.Net.Exceptions.UnsupportedSecuritySchemeException)
         {
            result.File = file;
            result.IsUserPasswordSet = false;
            result.IsSecurityException = true;
            AddToListOfCorruptedPDFs(file);
         }
         catch (Exception ex)
         {

            AddToListOfCorruptedPDFs(file);
            Logger.Error(handler => handler("Error in PDF analysis (pdfium): {0}", file), ex);
         }

         return result;
      }
   }
}
