/*
 * Checks and normalizes how a PDF opens in a viewer, and reports which protection restrictions it
 * carries, as two workflow actions exported through MEF plus private helpers that read the
 * document catalog with Pdfium. The layout action asks pdfium_CheckMagnificationAndPageLayout for
 * a string of bracketed issue tags. When that string is non-empty, the action rewrites the
 * catalog's PageLayout, OpenAction and PageMode entries and flags the document for saving. Both
 * actions either reuse an open PDFEx passed in modParams under P_PDFEX or load one themselves, and
 * they close it only in the latter case. The remaining helpers read destinations, zoom values,
 * opening settings and reference XObjects without changing the document.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;

using Common.Logging;

using ZALVAVIA.Automator.Globals;


namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Workflow action that resets a PDF's opening settings when the check finds a layout,
        /// zoom, JavaScript or bookmark pane issue. It acts only on files that are not ignored and
        /// that end in .pdf, and it does nothing in test mode. The save_success_to variable becomes
        /// "true" only when the catalog is rewritten. A document that fails to open is reported
        /// through HandleError and save_error_to instead of throwing.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{BF240D79-DE62-4851-B32A-7762BF936E88}",
        Category = "PDFIUM", Subject = "Misc",
        Check = "Set Layout and Magnification defaults",
        Parameters = "pdf,ignore_file_list,show_ignored,save_success_to,save_error_to,report_error",
        LicKey = "PDF")]
        public void pdfium_SetLayoutAndMagnification(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Picks the implementation of the activity whose configured parameters the following
            // lookups read.
            int acti = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actParams = activity.Implementations[acti].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actParams, modParams, false);
            string ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actParams, modParams);
            bool show_ignored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParams, modParams, "false"));
            string save_success_to = Extension.GetParam("save_success_to", actParams, modParams, "").Trim();
            string save_error_to = Extension.GetParamResolved("save_error_to", actParams, modParams, false, "").Trim();
            bool report_error = Misc.BoolFromString(Extension.GetParamResolved("report_error", actParams, modParams, false, "false"));

            // Resetting here means that every exit below, including ignored files, test runs and
            // open failures, leaves "false" unless the rewrite at the end succeeds.
            if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "false");

            // The extension test uses the current culture and ignores case, so "Report.PDF" is
            // processed while "report.pdfx" is skipped.
            if (pdfium_IgnoreThisDocument(activity, acti, true, pdf, ignore_file_list, show_ignored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // do nothing
            }
            else
            {
                // Test runs stop before the file is opened, so no document is loaded or changed.
                if (activity.IsTest == true)
                {
                    return;
                }

                PDFEx pex;
                bool bcloseDoc = false;

                // Without a shared PDFEx under P_PDFEX, the document is loaded here, and bcloseDoc
                // records that this call owns it and must close it. A shared one is left open for
                // the actions that follow.
                if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                {
                    pex = pdfium_TryLoadPDF(pdf, modParams);
                    bcloseDoc = true;
                }
                else
                {
                    pex = (PDFEx)modParams[P_PDFEX].Value;
                }

                // An unreadable or corrupted file gives a PDFEx whose PdfiumDoc is null; the error
                // text and the save_error_to message let the workflow branch on the failure.
                if (pex.PdfiumDoc == null)
                {
                    Extension.HandleError(activity, acti, save_success_to, save_error_to, report_error, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                                            pdf);
                    if (!string.IsNullOrEmpty(save_error_to)) Extension.SetVariable(save_error_to, "Could not open document");
                    return;
                }

                // Single-page layout is not accepted here, and a JavaScript name tree counts as an
                // issue, so the strictest form of the check decides. Any non-empty result,
                // including one that names only a bookmark pane mismatch, triggers the full reset
                // below.
                string strDocIssueMessage = pdfium_CheckMagnificationAndPageLayout(pex.PdfiumDoc, pdf, false, true);
                if (!string.IsNullOrEmpty(strDocIssueMessage))
                {
                    // A PDF null object as PageLayout leaves the choice to the viewer's default,
                    // and the check accepts a null entry on the next run.
                    pex.PdfiumDoc.Root.SetAt("PageLayout", Patagames.Pdf.Net.BasicTypes.PdfTypeNull.Create());

                    // Removing OpenAction drops any start page and zoom; a missing OpenAction
                    // passes the check.
                    if (pex.PdfiumDoc.Root.ContainsKey("OpenAction")) pex.PdfiumDoc.Root.Remove("OpenAction");

                    // PageMode follows the outline: with at least one bookmark the outline pane is
                    // opened, otherwise the entry is nulled. This matches the two bookmark
                    // conditions that the check reports.
                    if ((pex.PdfiumDoc.Bookmarks != null) && (pex.PdfiumDoc.Bookmarks.Count > 0))
                    {
                        pex.PdfiumDoc.Root.SetAt("PageMode", Patagames.Pdf.Net.BasicTypes.PdfTypeName.Create("UseOutlines"));
                    }
                    else
                    {
                        pex.PdfiumDoc.Root.SetAt("PageMode", Patagames.Pdf.Net.BasicTypes.PdfTypeNull.Create());
                    }

                    if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "true");

                    // The catalog edits exist only in memory; IsSaveRequired marks them as needing
                    // to be written.
                    pex.IsSaveRequired = true;
                    // The finding names the PDFEx file and is raised only when a rewrite took
                    // place.
                    Extension.Finding(activity, acti, "Opening settings", false, new string[] { pex.File, "Opening settings have been updated." });
                }

                // A failed save is reported through HandleError, so the update still completes
                // without an exception.
                try
                {
                    // Only a document opened by this call is closed here; a shared one stays open
                    // for later actions.
                    if (bcloseDoc && !pex.Close(modParams))
                        Extension.HandleError(activity, acti, save_success_to, save_error_to, report_error, "Error when saving modified PDF", pdf);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns bracketed tags naming opening-setting issues, or an empty string when the
        /// document opens with a default layout, no fixed zoom and a bookmark pane that matches its
        /// outline. The tags are "[layout]", "[bookmarks_but_pane_not_visible]" and
        /// "[no_bookmarks_but_pane_visible]", appended in that order, so a result may read
        /// "[layout][bookmarks_but_pane_not_visible]". allowSinglePageLayout also accepts a
        /// SinglePage layout name. checkforJavaScript makes a document-level JavaScript name tree
        /// count as a layout issue.
        /// </summary>
        private string pdfium_CheckMagnificationAndPageLayout(Patagames.Pdf.Net.PdfDocument inputPDF, string docFullName, bool allowSinglePageLayout, bool checkforJavaScript = false)
        {
            string strDocIssueMessage = "";
            try
            {
                // Starts as acceptable, so a catalog without a PageLayout entry passes this part
                // of the check.
                bool bIsPageDisplaySet = true;

                PdfTypeBase element_PageLayoutRegular;
                if (inputPDF.Root.TryGetValue("PageLayout", out element_PageLayoutRegular))
                {
                    // A PageLayout that is a null object or the name "null" is acceptable; any
                    // other value, such as /OneColumn or a non-name object, fails.
                    if (!allowSinglePageLayout)
                    {
                        bIsPageDisplaySet = ((element_PageLayoutRegular != null) && !element_PageLayoutRegular.Is<PdfTypeNull>())
                                            ? element_PageLayoutRegular.Is<PdfTypeName>() && element_PageLayoutRegular.As<PdfTypeName>().Value.Equals("null")
                                            : true;
                    }
                    else
                    {
                        // Same rule as above, with /SinglePage added as an accepted name.
                        bIsPageDisplaySet = (((element_PageLayoutRegular != null) && !element_PageLayoutRegular.Is<PdfTypeNull>())
                                               ? element_PageLayoutRegular.Is<PdfTypeName>() && element_PageLayoutRegular.As<PdfTypeName>().Value.Equals("null")
                                               : true)
                                            || (element_PageLayoutRegular.Is<PdfTypeName>() && element_PageLayoutRegular.As<PdfTypeName>().Value.Equals("SinglePage"));

                    }

                    // ViewerPreferences is consulted only when the catalog's own PageLayout is
                    // absent as a C# null or is a PDF null object.
                    if ((element_PageLayoutRegular == null) || element_PageLayoutRegular.Is<PdfTypeNull>())
                    {
                        PdfTypeBase element_ViewerPreferences;
                        if (inputPDF.Root.TryGetValue("ViewerPreferences", out element_ViewerPreferences))
                        {
                            PdfTypeBase element_PageLayout;
                            if (element_ViewerPreferences.Is<PdfTypeDictionary>() &&
                                element_ViewerPreferences.As<PdfTypeDictionary>().TryGetValue("PageLayout", out element_PageLayout))
                            {

                                if (!allowSinglePageLayout)
                                    bIsPageDisplaySet = ((element_PageLayout != null) && !element_PageLayout.Is<PdfTypeNull>())
                                                        ? element_PageLayoutRegular.Is<PdfTypeName>() && element_PageLayoutRegular.As<PdfTypeName>().Value.Equals("null")
                                                        : true;
                                else
                                    bIsPageDisplaySet = (((element_PageLayout != null) && !element_PageLayout.Is<PdfTypeNull>())
                                                        ? element_PageLayoutRegular.Is<PdfTypeName>() && element_PageLayoutRegular.As<PdfTypeName>().Value.Equals("null")
                                                        : true) || (element_PageLayout.Is<PdfTypeName>() && element_PageLayout.As<PdfTypeName>().Value.Equals("SinglePage"));

                                // The wrappers fetched in this branch are disposed once they have
                                // been read.
                                if (element_PageLayout != null) element_PageLayout.Dispose();
                            }

                            if (element_ViewerPreferences != null) element_ViewerPreferences.Dispose();
                        }
                        if (element_PageLayoutRegular != null) element_PageLayoutRegular.Dispose();
                    }
                }

                // Open Action
                bool bIsFitPageView = true;
                // Starts as acceptable, so a missing OpenAction, or an action dictionary without a
                // D entry, passes.
                PdfTypeBase element_OpenAction;
                if (inputPDF.Root.TryGetValue("OpenAction", out element_OpenAction))
                {
                    if (element_OpenAction.Is<PdfTypeDictionary>())
                    {
                        PdfTypeBase element_ActionDestination;
                        if (element_OpenAction.As<PdfTypeDictionary>().TryGetValue("D", out element_ActionDestination))
                        {
                            // Only an explicit five-element destination array, such as [page /XYZ
                            // left top zoom], can pass; any other D value fails the check.
                            bIsFitPageView = (element_ActionDestination.Is<PdfTypeArray>() && (element_ActionDestination.As<PdfTypeArray>().Count == 5));
                            if (bIsFitPageView)
                            {
                                PdfTypeBase element_Zoom = element_ActionDestination.As<PdfTypeArray>()[4];
                                // The fifth element is the zoom. A missing value, a null object or
                                // a number whose integer value is 0 keeps the viewer's zoom and
                                // passes, while a zoom of 2 fails.
                                bIsFitPageView = ((element_Zoom != null) && !element_Zoom.Is<PdfTypeNull>())
                                                        ? element_Zoom.Is<PdfTypeNumber>() && element_Zoom.As<PdfTypeNumber>().IntValue == 0
                                                        : true;
                            }
                        }
                    }
                    else if (element_OpenAction.Is<PdfTypeArray>() &&
                            (element_OpenAction.As<PdfTypeArray>().Count == 5))
                    {
                        // An OpenAction given directly as a five-element destination array is
                        // judged by the same zoom rule.
                        PdfTypeBase element_Zoom = element_OpenAction.As<PdfTypeArray>()[4];
                        bIsFitPageView = ((element_Zoom != null) && !element_Zoom.Is<PdfTypeNull>())
                                                ? element_Zoom.Is<PdfTypeNumber>() && element_Zoom.As<PdfTypeNumber>().IntValue == 0
                                                : true;
                    }
                    else if ((element_OpenAction != null) && !element_OpenAction.Is<PdfTypeNull>())
                    {
                        // Arrays with other than five elements also land here, so a destination
                        // such as [page /Fit], with two elements, fails.
                        bIsFitPageView = false; // some other type, OpenAction should not be
                    }
                    if (element_OpenAction != null) element_OpenAction.Dispose();
                }

                PdfTypeBase element_Names;
                if (inputPDF.Root.TryGetValue("Names", out element_Names))
                {
                    if (element_Names.Is<PdfTypeDictionary>())
                    {
                        PdfTypeBase element_JavaScript;
                        if (element_Names.As<PdfTypeDictionary>().TryGetValue("JavaScript", out element_JavaScript))
                        {
                            // The JavaScript entry is looked up only when Names is a dictionary,
                            // and its contents are not inspected; its presence alone fails the
                            // check when checkforJavaScript is set.
                            if (checkforJavaScript)
                                bIsFitPageView = false; // Some PDF files have custom JavaScript that calls a build-in
                            // javascript function (PlugInsApp.executeMenuItem or AcroForm.DropDownDisplayState)
                            // that changes the behavior as if the document was opened with FitAllZoom or FitWidth
                            // settings.
                            // http://www.adobe.com/devnet/acrobat/javascript.html
                        }
                    }
                    if (element_Names != null) element_Names.Dispose();
                }

                // The layout and zoom results collapse into one tag, so the caller cannot tell
                // which of them failed.
                if (!bIsPageDisplaySet || !bIsFitPageView)
                {
                    // THE ERROR OR CONDITION, THAT NEEDS TO BE ADDRESSED
                    strDocIssueMessage += "[layout]";
                }

                // Bookmarks come from the document outline; when there is at least one entry,
                // PageMode is expected to be /UseOutlines.
                if (inputPDF != null)
                {
                    if ((inputPDF.Bookmarks != null) && (inputPDF.Bookmarks.Count > 0))
                    {
                        PdfTypeBase element_PageMode;
                        inputPDF.Root.TryGetValue("PageMode", out element_PageMode);

                        // A missing or null PageMode, or any other name such as /UseNone, is
                        // reported; a PageMode that is present but is not a name is not reported.
                        if ((element_PageMode != null) && !element_PageMode.Is<PdfTypeNull>())
                        {
                            if (element_PageMode.Is<PdfTypeName>() && !element_PageMode.As<PdfTypeName>().Value.Equals("UseOutlines"))
                            {
                                strDocIssueMessage += "[bookmarks_but_pane_not_visible]";
                            }
                        }
                        else
                        {
                            strDocIssueMessage += "[bookmarks_but_pane_not_visible]";
                        }

                        if (element_PageMode != null) element_PageMode.Dispose();
                    }
                    else
                    {
                        // Without bookmarks, only an explicit /UseOutlines is reported, since that
                        // would open an empty pane.
                        PdfTypeBase element_PageMode;
                        if (inputPDF.Root.TryGetValue("PageMode", out element_PageMode))
                        {
                            if (element_PageMode.Is<PdfTypeName>() && element_PageMode.As<PdfTypeName>().Value.Equals("UseOutlines"))
                            {
                                strDocIssueMessage += "[no_bookmarks_but_pane_visible]";
                            }
                            element_PageMode.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The outer and inner messages are joined without a separator. An exception thrown
                // before any tag was added yields an empty string, the same result as a document
                // with no issues.
                Logger.Error(exc.Message + (exc.InnerException != null ? exc.InnerException.Message : ""));

            }
            return strDocIssueMessage;
        }

        /// <summary>
        /// Describes a document's opening settings as a dictionary with the keys "layout",
        /// "openaction" and "navigationtab", each "null" when its entry is absent or of an
        /// unhandled type. Layout comes from the catalog's PageLayout name, falling back to
        /// ViewerPreferences. The open action is rendered from its destination, and navigationtab
        /// is the PageMode name. An exception before the keys are added returns an empty
        /// dictionary; one after that leaves the values set so far.
        /// </summary>
        private Dictionary<string, string> pdfium_GetMagnificationAndPageLayout(PDFEx pex)
        {
            Dictionary<string, string> details = new Dictionary<string, string>();
            try
            {
                // Stays null when PageLayout is missing or is not a name, which sends the lookup
                // to ViewerPreferences below.
                string layout = null;

                PdfTypeBase element_PageLayoutRegular;
                if (pex.PdfiumDoc.Root.TryGetValue("PageLayout", out element_PageLayoutRegular))
                {
                    if (element_PageLayoutRegular.Is<PdfTypeName>())
                    {
                        layout = element_PageLayoutRegular.As<PdfTypeName>().Value;
                    }
                    element_PageLayoutRegular.Dispose();
                }

                // Keys are added once and then overwritten through the indexer, so all three exist
                // even when later lookups find nothing.
                details.Add("layout", "");
                details.Add("openaction", "");
                details.Add("navigationtab", "");

                details["layout"] = "null";

                if (layout == null)
                {
                    PdfTypeBase element_ViewerPreferences;
                    if (pex.PdfiumDoc.Root.TryGetValue("ViewerPreferences", out element_ViewerPreferences))
                    {
                        PdfTypeBase element_PageLayout;
                        if (element_ViewerPreferences.Is<PdfTypeDictionary>() &&
                            element_ViewerPreferences.As<PdfTypeDictionary>().TryGetValue("PageLayout", out element_PageLayout))
                        {
                            if ((element_PageLayout != null) && !element_PageLayout.Is<PdfTypeNull>())
                            {
                                if (element_PageLayout.Is<PdfTypeName>())
                                {
                                    details["layout"] = element_PageLayout.As<PdfTypeName>().Value;
                                }
                            }
                            if (element_PageLayout != null) element_PageLayout.Dispose();
                        }
                        if (element_ViewerPreferences != null) element_ViewerPreferences.Dispose();
                    }
                }
                else
                    details["layout"] = layout;

                details["openaction"] = "null";
                PdfTypeBase element_OpenAction;
                if (pex.PdfiumDoc.Root.TryGetValue("OpenAction", out element_OpenAction))
                {
                    // The entry passes through Resolve before its type is tested, unlike in
                    // pdfium_CheckMagnificationAndPageLayout, which tests the raw value.
                    element_OpenAction = WorkflowExtension_pdfium_Extender.Resolve(element_OpenAction);
                    if (element_OpenAction.Is<PdfTypeDictionary>())
                    {

                        PdfTypeBase element_ActionDestination;
                        if (element_OpenAction.As<PdfTypeDictionary>().TryGetValue("D", out element_ActionDestination))
                        {
                            if (element_ActionDestination.Is<PdfTypeArray>())
                            {
                                XDestination dest = pdfium_GetDestination(element_ActionDestination.As<PdfTypeArray>());
                                // The value reads type, page and zoom, for example "Page:1/Zoom:0"
                                // for a page dictionary with a null zoom. pdfium_GetDestination
                                // leaves DestPage at 0, so the page part reads 1.
                                details["openaction"] = dest.DestType + ":" + (1 + dest.DestPage).ToString() + "/Zoom:" + dest.DestZoom.ToString();
                            }
                        }
                    }
                    else if (element_OpenAction.Is<PdfTypeArray>())
                    {
                        //Destinations:http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdf_reference_1-7.pdf , p.583
                        //Actions:    http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdf_reference_1-7.pdf , p.621
                        List<LinkInfo> linkInfos = new List<LinkInfo>();
                        int index = 0;
                        // A direct destination array is passed to pdfium_ProcessHyperlinkActions
                        // with page -1 and an empty link list, then stored as the array's own text
                        // form.
                        pdfium_ProcessHyperlinkActions("x", pex, null, element_OpenAction, -1, ref linkInfos, index, false, "");
                        details["openaction"] = element_OpenAction.As<PdfTypeArray>().ToString();
                    }
                    else if ((element_OpenAction != null) && !element_OpenAction.Is<PdfTypeNull>())
                    {
                        // Any other non-null value, such as a string, is stored as its text form.
                        details["openaction"] = element_OpenAction.ToString();
                    }
                    if (element_OpenAction != null) element_OpenAction.Dispose();
                }

                // PageMode is reported only when it is a name, for example "UseOutlines"; other
                // types leave "null".
                details["navigationtab"] = "null";
                PdfTypeBase element_PageMode;
                if (pex.PdfiumDoc.Root.TryGetValue("PageMode", out element_PageMode))
                {
                    if (element_PageMode.Is<PdfTypeName>())
                    {
                        details["navigationtab"] = element_PageMode.As<PdfTypeName>().Value;
                    }
                    element_PageMode.Dispose();
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message + (exc.InnerException != null ? exc.InnerException.Message : ""));

            }
            return details;
        }


        /// <summary>
        /// True when a destination array has a fifth element that is a null object or a number at
        /// or below 0, which in an /XYZ destination keeps the viewer's zoom. For example, [page
        /// /XYZ 0 792 0] gives true and [page /XYZ 0 792 1.5] gives false. Arrays shorter than
        /// five, such as [page /Fit], give false.
        /// </summary>
        private bool pdfium_IsInheritZoom(PdfTypeArray dest)
        {
            if (dest.Count >= 5)
            {
                PdfTypeBase element_Zoom = ((PdfTypeBase)dest).As<PdfTypeArray>()[4];
                return (element_Zoom.Is<PdfTypeNull>() ||
                        (element_Zoom.Is<PdfTypeNumber>() && element_Zoom.As<PdfTypeNumber>().FloatValue <= 0.0));
            }
            return false;
        }

        /// <summary>
        /// Returns the fifth element as a float zoom, or 0 when the array is shorter than five or
        /// that element is a null object or not a number. 0 therefore stands both for "keep current
        /// zoom" and for "no zoom given"; [page /XYZ 0 792 1.5] returns 1.5.
        /// </summary>
        private float pdfium_GetDestinationZoom(PdfTypeArray dest)
        {
            if (dest.Count >= 5)
            {
                PdfTypeBase element_Zoom = ((PdfTypeBase)dest).As<PdfTypeArray>()[4];
                if (element_Zoom.Is<PdfTypeNull>())
                    return 0f;
                else if (element_Zoom.Is<PdfTypeNumber>())
                    return element_Zoom.As<PdfTypeNumber>().FloatValue;
            }
            return 0f;
        }

        /// <summary>
        /// Builds an XDestination from a destination array: DestType from the first element, and
        /// DestZoom from a numeric fifth element. DestPage is set to 0 and not changed here. A
        /// first element of another type, such as an integer, leaves DestType empty, and a
        /// non-numeric or missing zoom leaves 0.
        /// </summary>
        private XDestination pdfium_GetDestination(PdfTypeArray dest)
        {
            XDestination dst = new XDestination();
            dst.DestPage = 0;
            PdfTypeBase element_Page = dest[0];

            element_Page = WorkflowExtension_pdfium_Extender.Resolve(element_Page);

            dst.DestType = "";

            // A string first element becomes DestType in its Unicode form; a dictionary gives its
            // /Type value, which for a page object is normally "Page".
            if (element_Page.Is<PdfTypeString>())
                dst.DestType = element_Page.As<PdfTypeString>().UnicodeString;
            else if (element_Page.Is<PdfTypeDictionary>())
            {
                PdfTypeBase element_Type;
                if (element_Page.As<PdfTypeDictionary>().TryGetValue("Type", out element_Type))
                {
                    if (element_Type.Is<PdfTypeName>()) dst.DestType = element_Type.As<PdfTypeName>().Value;
                    if (element_Type.Is<PdfTypeString>()) dst.DestType = element_Type.As<PdfTypeString>().UnicodeString;
                    element_Type.Dispose();
                }
            }

            dst.DestZoom = 0f;
            if (dest.Count >= 5)
            {
                if (dest[4].Is<PdfTypeNumber>())
                {
                    dst.DestZoom = dest[4].As<PdfTypeNumber>().FloatValue;
                }
                else
                {
                    dst.DestZoom = 0;
                }
            }
            return dst;
        }

        /// <summary>
        /// Returns true when any XObject in the page's resources is a stream whose dictionary has a
        /// Ref entry, which in PDF marks a reference XObject that imports a page from another file.
        /// The scan stops at the first such stream and disposes the fetched wrappers before
        /// returning. It gives false when the page has no Resources, no XObject entry or no such
        /// stream.
        /// </summary>
        private bool pdfium_CheckForXRef(PdfPage page)
        {
            PdfTypeBase element_Resources;
            if (page.Dictionary.TryGetValue("Resources", out element_Resources))
            {
                // Both the Resources and XObject values pass through Resolve before they are used
                // as dictionaries.
                element_Resources = WorkflowExtension_pdfium_Extender.Resolve(element_Resources);
                if (element_Resources.Is<PdfTypeDictionary>())
                {
                    PdfTypeBase element_XObject;
                    if (element_Resources.As<PdfTypeDictionary>().TryGetValue("XObject", out element_XObject))
                    {
                        element_XObject = WorkflowExtension_pdfium_Extender.Resolve(element_XObject);
                        foreach (PdfTypeBase xObject in element_XObject.As<PdfTypeDictionary>().Values)
                        {
                            if (xObject.Is<PdfTypeStream>())
                            {
                                PdfTypeBase element_StreamRef;
                                if (xObject.As<PdfTypeStream>().Dictionary.TryGetValue("Ref", out element_StreamRef))
                                {
                                    if (element_StreamRef != null)
                                    {
                                        element_StreamRef.Dispose();
                                        element_XObject.Dispose();
                                        element_Resources.Dispose();
                                        return true;
                                    }
                                }
                            }
                        }
                        element_XObject.Dispose();
                    }
                }
                element_Resources.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Workflow action that reports which protections a PDF has, limited to the kinds named in
        /// check_mode. An open password or a security exception is reported on its own. For
        /// documents that opened, permission bits, an encryption dictionary and an owner password
        /// entry are tested, and their localized texts are concatenated. Findings are shown unless
        /// hide_findings is set, with report_text replacing the default arguments, and
        /// save_result_to receives the combined text.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{32A09AE6-EA33-4CD7-8331-1BA20D2445DD}",
        Category = "PDFIUM", Subject = "Protection",
        Check = "Analyze all protection types",
        Parameters = "pdf,ignore_file_list,check_mode,show_ignored,hide_findings,save_result_to,report_text,save_error_to,save_success_to",
        LicKey = "PDF")]
        public void pdfium_CheckProtection(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int acti = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actParams = activity.Implementations[acti].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actParams, modParams, false);
            string ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actParams, modParams);
            string check_mode = Extension.GetParamResolved("check_mode", actParams, modParams, false);
            bool show_ignored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParams, modParams, "false"));
            bool hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actParams, modParams, false, "false"));
            string save_result_to = Extension.GetParamResolved("save_result_to", actParams, modParams, false, "").Trim();
            string report_text = Extension.GetParamResolved("report_text", actParams, modParams, false, "").Trim();
            string save_error_to = Extension.GetParamResolved("save_error_to", actParams, modParams, false, "");
            string save_success_to = Extension.GetParamResolved("save_success_to", actParams, modParams, false, "");

            if (pdfium_IgnoreThisDocument(activity, acti, false, pdf, ignore_file_list, show_ignored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // do nothing
            }
            else
            {
                if (activity.IsTest == true)
                {
                    return;
                }

                // Cleared before loading, so the variable keeps no earlier result when this run
                // finds nothing or stops at an invalid check_mode.
                if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "");

                PDFEx pex;
                bool bcloseDoc = false;

                // Same ownership rule as in pdfium_SetLayoutAndMagnification: only a document
                // loaded here is closed here.
                if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                {
                    pex = pdfium_TryLoadPDF(pdf, modParams);
                    bcloseDoc = true;
                }
                else
                {
                    pex = (PDFEx)modParams[P_PDFEX].Value;
                }

                CheckMode eCheckMode = CheckMode.notset;

                // Enum.TryParse accepts a comma-separated list of names such as "no_print,
                // encrypted", combined into one value for the HasFlag tests below. An unparsable
                // value closes a document loaded here and returns without any finding.
                if (!Enum.TryParse(check_mode, out eCheckMode))
                {
                    try
                    {
                        if (bcloseDoc) pex.Close(modParams);
                    }
                    catch
                    {
                    }
                    return;
                }

                string resultSaveContent = "";

                // A document behind an open password, or one that raised a security exception, is
                // reported only when cannot_open is requested; "[Open Password]" is kept for
                // save_result_to.
                if ((pex.IsUserPasswordSet || pex.IsSecurityException)
                     && eCheckMode.HasFlag(CheckMode.cannot_open))
                {
                    if (!string.IsNullOrEmpty(save_result_to)) resultSaveContent = "[Open Password]";
                    // With report_text empty, the finding gets the file path as its argument;
                    // otherwise it gets the report_text value.
                    if (!hide_findings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, acti, pdf, I18N.AddWrapper("i18n_txt_rpt_pdf_document_requires_password"),
                                                            false, new string[] { pdf });
                    if (!hide_findings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, acti, pdf, I18N.AddWrapper("i18n_txt_rpt_pdf_document_requires_password"),
                                                            false, new string[] { report_text });
                }

                string resultFindings = "";
                // Permission tests need an opened document, so they are skipped for
                // password-protected files and when PdfiumDoc is null, which leaves resultFindings
                // empty.
                if (!pex.IsUserPasswordSet && !pex.IsSecurityException && pex.PdfiumDoc != null)
                {
                    // The masks follow the PDF permission flags: 4 print, 8 modify, 16 copy, 32
                    // annotate, 256 fill forms, 512 accessibility extraction, 1024 assemble, 2048
                    // high-quality print. Printing counts as denied only when both print bits are
                    // clear, so a Permission with 2048 set and 4 clear passes.
                    if (eCheckMode.HasFlag(CheckMode.no_print) && ((int)pex.PdfiumDoc.Permission & 4) == 0
                                                                && ((int)pex.PdfiumDoc.Permission & 2048) == 0)
                    {
                        // Each denial appends its localized text directly, so several findings are
                        // joined without a separator.
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_printing");
                    }
                    if (eCheckMode.HasFlag(CheckMode.no_commenting) && ((int)pex.PdfiumDoc.Permission & 32) == 0)
                    {
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_commenting");
                    }
                    if (eCheckMode.HasFlag(CheckMode.no_copy_content) && ((int)pex.PdfiumDoc.Permission & 16) == 0)
                    {
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_copycontent");
                    }
                    if (eCheckMode.HasFlag(CheckMode.no_assembly) && ((int)pex.PdfiumDoc.Permission & 1024) == 0)
                    {
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_assemble_document");
                    }
                    if (eCheckMode.HasFlag(CheckMode.no_modify_content) && ((int)pex.PdfiumDoc.Permission & 8) == 0)
                    {
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_modifycontent");
                    }
                    if (eCheckMode.HasFlag(CheckMode.no_field_fill_and_sign) && ((int)pex.PdfiumDoc.Permission & 256) == 0)
                    {
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_fillandsign");
                    }
                    if (eCheckMode.HasFlag(CheckMode.no_accessibility) && ((int)pex.PdfiumDoc.Permission & 512) == 0)
                    {
                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_denies_accessibility");
                    }
                    if (eCheckMode.HasFlag(CheckMode.encrypted))
                    {
                        try
                        {
                            PdfTypeDictionary Trailer = pex.PdfiumDoc.Trailer;
                            // Encryption is reported only when the trailer has an Encrypt entry
                            // and the dictionary Pdfium returns for it has at least one key.
                            // Errors are logged, and the remaining checks still run.
                            if (Trailer.ContainsKey("Encrypt"))
                            {
                                IntPtr encryptDict = Pdfium.FPDF_GetEncryptDictionary(pex.PdfiumDoc.Handle);
                                if (Pdfium.FPDFDICT_GetCount(encryptDict) > 0)
                                {
                                    resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_is_encrypted");
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Error("Error checking for encryption: " + pex.File, exc);
                        }
                    }
                    if (eCheckMode.HasFlag(CheckMode.owner_password))
                    {
                        try
                        {
                            PdfTypeDictionary Trailer = pex.PdfiumDoc.Trailer;
                            if (Trailer.ContainsKey("Encrypt"))
                            {
                                IntPtr encryptDict = Pdfium.FPDF_GetEncryptDictionary(pex.PdfiumDoc.Handle);
                                // An owner password is reported when the encryption dictionary has
                                // an O entry whose string value is non-empty.
                                if (Pdfium.FPDFDICT_KeyExist(encryptDict, "O"))
                                {
                                    if (!string.IsNullOrEmpty(Pdfium.FPDFDICT_GetStringBy(encryptDict, "O")))
                                    {
                                        resultFindings += I18N.L10N("i18n_txt_rpt_pdf_document_has_ownerpw");
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Error("Error checking for owner password: " + pex.File, exc);
                        }
                    }
                }
                // The two parts exclude each other through IsUserPasswordSet and
                // IsSecurityException, so the stored text is "[Open Password]", the concatenated
                // findings, or empty.
                if (!string.IsNullOrEmpty(save_result_to))
                {
                    resultSaveContent += resultFindings;
                    Extension.SetVariable(save_result_to, resultSaveContent);
                }
                // A protection finding is raised only when at least one requested check matched
                // and hide_findings is off; report_text again replaces the file path and findings
                // as arguments.
                if (!string.IsNullOrEmpty(resultFindings) && !hide_findings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, acti, pdf,
                    I18N.AddWrapper("i18n_txt_rpt_pdf_protection_found"),
                    false,
                    new string[] { pdf,
                                resultFindings});
                if (!string.IsNullOrEmpty(resultFindings) && !hide_findings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, acti, pdf,
                            I18N.AddWrapper("i18n_txt_rpt_pdf_protection_found"),
                            false,
                            new string[] { report_text });

                try
                {
                    // Only a document opened by this call is closed; exceptions from Close are
                    // ignored, so the action ends normally.
                    if (bcloseDoc) pex.Close(modParams);
                }
                catch
                {
                }
            }
        }
    }
}
