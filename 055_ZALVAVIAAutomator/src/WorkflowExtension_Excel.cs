/*
 * Exposes Excel workbook operations as workflow actions built on EPPlus: opening, saving and
 * closing files, adding and removing worksheets, reading and writing cell values, rich-text runs
 * and styles, merging cells, placing images and exporting sheets as XML. Each action resolves its
 * parameters through the shared Extension helper and sets the success variable to true before
 * doing any work. Failures that an action catches go to HandleError together with the success and
 * error variable names. Open workbooks live in an in-memory cache keyed by the exact file_path
 * text, so OpenDocument must run before any other action on that path, and SaveDocument must run
 * before CloseDocument if edits are to reach disk. Cell-level actions find their target through
 * GetAddressedCells, and Initialize must run first because every action uses the Extension it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ZALVAVIA.Automator.Globals;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using Image = System.Drawing.Image;

namespace ZALVAVIA.Automator
{
	/// <summary>
	/// One instance holds one cache of open workbooks, and all of its actions share it, so a
	/// document opened by one action is visible to later actions on the same instance.
	/// </summary>
	public class WorkflowExtension_Excel
	{
		[Import] private CompositionContainer _myCC = null;

		/// <summary>
		/// Filled by MEF composition; Initialize passes this and the runtime data into the
		/// Extension helper.
		/// </summary>
		[Import] private IProfileData _profileData = null;

		[Import] private IWorkflowRuntimeData _runtimeData = null;

		[Import] private ILicenseData _licenseData = null;

		/// <summary>
		/// Created in Initialize and dereferenced by every action, so calling an action before
		/// Initialize throws a NullReferenceException.
		/// </summary>
		private Extension _extension;

		public static CompositionContainer _debugCC = null;

		/// <summary>
		/// Maps the file_path text to its loaded package. Keys use the default case-sensitive
		/// string comparison, so "a.xlsx" and "A.xlsx" are separate entries, and every lookup must
		/// pass the path exactly as OpenDocument stored it (or as save_as renamed it).
		/// </summary>
		private readonly Dictionary<string, ExcelPackage> _openDocuments = new Dictionary<string, ExcelPackage>();

    	private const string SUBJECT = "Excel spreadsheet documents";

		/// <summary>
		/// Mode values for AddSetCellSegment, compared without regard to case; append is the
		/// default when no mode is given.
		/// </summary>
		private const string MODE_INSERT = "insert";
		private const string MODE_APPEND = "append";
		private const string MODE_REPLACE = "replace";

		/// <summary>
		/// Border names accepted by SetCellStyle. The border parameter is lowercased before the
		/// switch, so "Top" and "TOP" both match BORDER_TOP.
		/// </summary>
		private const string BORDER_TOP = "top";
		private const string BORDER_RIGHT = "right";
		private const string BORDER_BOTTOM = "bottom";
		private const string BORDER_LEFT = "left";
		private const string BORDER_DIAGONAL = "diagonal";

		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "", Category = "Office Documents", Subject = "", Check = "",
            Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
		{
			// Builds the helper that every action uses for parameter resolution, variables,
			// logging and error handling, from the imported profile and runtime data.
			_extension = new Extension(_profileData, _runtimeData);
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(	
			Id = "{800F787D-04CC-4DA3-8A92-325229140BCE}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT 
			, Check = "Open Document" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path,calculate_formulas,create_if_not_exists,worksheet" 
            , LicKey = "General"
		)]
		public void OpenDocument(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			// Picks which of the activity's implementations supplies the configured parameters.
			// Each later GetParamResolved call receives both those parameters and modParams, and
			// its last argument is the default text.
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			string string_file_path = _extension.GetParamResolved("file_path", actionParams, _modParms, false, string.Empty);
            bool bool_calculate_formulas = _extension.GetParamResolved("calculate_formulas", actionParams, _modParms, false, "false").BoolFromString();
			bool bool_create_if_not_exists = _extension.GetParamResolved("create_if_not_exists", actionParams, _modParms, false, "false").BoolFromString();
            string worksheet = _extension.GetParamResolved("worksheet", actionParams, _modParms, false, string.Empty);

			// Success is recorded before any work. Every failure path below passes this same
			// variable name to HandleError, so the failure is reported there.
			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			try
			{
				FileInfo fileInfo = new FileInfo(string_file_path);
				// Without create_if_not_exists, a missing file is an error and nothing is cached.
				// With it, a missing file is allowed and the package starts as a new, empty
				// workbook in memory until SaveDocument writes it.
				if (!bool_create_if_not_exists && !fileInfo.Exists)
				{
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_load_document", 
                                                                                                                                    "Unable to load the document \"{0}\".", 
                                                                                                                                    string_file_path), null);
					return;
				}

				ExcelPackage excelPackage = new ExcelPackage(fileInfo);
				// A sheet is added only for a file that did not exist. For an existing file the
				// worksheet parameter is not used here.
				if (!fileInfo.Exists && !string.IsNullOrEmpty(worksheet))
				{
					excelPackage.Workbook.Worksheets.Add(worksheet);
				}
				if (bool_calculate_formulas)
				{
					// Recalculates every formula once at load, so values read later reflect the
					// current inputs. Later edits are not recalculated unless SetCellContent is
					// asked to do it.
					excelPackage.Workbook.Calculate();
				}

				// Uses indexer assignment, so opening the same path again replaces the cached
				// package, and unsaved edits held in the old package are dropped.
				_openDocuments[string_file_path] = excelPackage;
			}
			catch (Exception e)
			{
				// Any failure while reading or parsing the file lands here with the exception
				// attached, and nothing is cached.
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_load_document", 
                                                                                                                                   "Unable to load the document \"{0}\".", 
                                                                                                                                   string_file_path), e);
				return;
			}
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(	
			Id = "{E9CE0FE3-314C-4114-8925-FA9B76295456}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT 
			, Check = "Save Document" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path,save_as" 
            , LicKey = "General"
		)]
		public void SaveDocument(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			string string_file_path = _extension.GetParamResolved("file_path", actionParams, _modParms, false, string.Empty);
			string string_save_as = _extension.GetParamResolved("save_as", actionParams, _modParms, false, string.Empty);

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			try
			{
				// Throws when file_path is empty or has not been opened; the catch below reports
				// either case.
				ExcelPackage excelPackage = GetPackageFromCache(string_file_path);

				// With save_as, the package is pointed at the new file and moved to the new key.
				// After this the old file_path no longer finds it, and later actions must use the
				// save_as path. Example: file_path "in.xlsx" with save_as "out.xlsx" writes
				// out.xlsx and leaves in.xlsx unchanged on disk. The key change happens before
				// Save, so it stays in effect even if the save throws.
				if (!string.IsNullOrEmpty(string_save_as))
				{
					excelPackage.File = new FileInfo(string_save_as);
					_openDocuments.Remove(string_file_path);
					_openDocuments[string_save_as] = excelPackage;
				}

				// Writes to the package's current File. The package stays cached, so editing can
				// continue afterwards, and CloseDocument is still needed to release it.
				excelPackage.Save();
			}
			catch (Exception e)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", 
                                                                                                                                     "Unable to close the document \"{0}\"",
                                                                                                                                     string_file_path), e);
				return;
			}
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(	
			Id = "{BB4FE381-93DC-4952-98F7-C708809C01C1}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT
			, Check = "Close Document" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path"
            , LicKey = "General"
		)]
		public void CloseDocument(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			string string_file_path = _extension.GetParamResolved("file_path", actionParams, _modParms, false, string.Empty);

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			try
			{
				// Closing only drops the cached package and saves nothing, so edits made since the
				// last SaveDocument are lost. Remove returns false when the path was never opened
				// or was already closed; that case is reported as an error without an exception.
				bool result = _openDocuments.Remove(string_file_path);

				if (!result)
				{
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", 
                                                                                                                                         "Unable to close the document \"{0}\"",
                                                                                                                                         string_file_path), null);
				}
			}
			catch (Exception e)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", 
                                                                                                                                     "Unable to close the document \"{0}\"",
                                                                                                                                     string_file_path), e);
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(	
			Id = "{0455C5F9-9E77-4A4D-98AC-9DAA9D986FA5}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT
			, Check = "Add Worksheet" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path,worksheet"
            , LicKey = "General")]
		public void AddWorksheet(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int num = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParameters = activity.Implementations[num].ActionParameters;
			Dictionary<string, ActionParam> _modParms = modParams;
			string String_save_error_to = _extension.GetParamResolved("save_error_to", actionParameters, _modParms, false, string.Empty);
			string String_save_success_to = _extension.GetParamResolved("save_success_to", actionParameters, _modParms, false, string.Empty);
			bool Bool_report_error = _extension.GetParamResolved("report_error", actionParameters, _modParms, false, "false").BoolFromString();
			string String_file_path = _extension.GetParamResolved("file_path", actionParameters, _modParms, false, string.Empty);
			string String_worksheet = _extension.GetParamResolved("worksheet", actionParameters, _modParms, false, string.Empty);
			if (!string.IsNullOrEmpty(String_save_success_to))
			{
				_extension.SetVariable(String_save_success_to, true);
			}
			// The worksheet name is checked before the cache lookup, so an empty name is reported
			// even when the document is not open.
			if (string.IsNullOrEmpty(String_worksheet))
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_worksheet_not_specified", "You have to specify the parameter worksheet"), null);
				return;
			}
			ExcelPackage excelPackage;
			try
			{
				excelPackage = GetPackageFromCache(String_file_path);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, InnerException.Message, InnerException);
				return;
			}
			// The comparison uses exact, case-sensitive Equals. A duplicate is reported and the
			// workbook is left unchanged.
			if (excelPackage.Workbook.Worksheets.Any((ExcelWorksheet sheet) => sheet.Name.Equals(String_worksheet)))
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, 
					I18N.AddWrapperWithDefault("i18n_office_error_worksheet_duplicate", "The document \"{0}\" already contains a worksheet named \"{1}\"", 
                                                                                                String_file_path, String_worksheet), null);
			}
			else
			{
				// The sheet is added in memory only and reaches disk on the next SaveDocument.
				excelPackage.Workbook.Worksheets.Add(String_worksheet);
			}
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{6CCAB1A5-878C-47E0-ABDD-98B24DC6F37B}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT
			, Check = "Remove Worksheet" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path,worksheet"
            , LicKey = "General")]
		public void RemoveWorksheet(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int num = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParameters = activity.Implementations[num].ActionParameters;
			Dictionary<string, ActionParam> _modParms = modParams;
			string String_save_error_to = _extension.GetParamResolved("save_error_to", actionParameters, _modParms, false, string.Empty);
			string String_save_success_to = _extension.GetParamResolved("save_success_to", actionParameters, _modParms, false, string.Empty);
			bool Bool_report_error = _extension.GetParamResolved("report_error", actionParameters, _modParms, false, "false").BoolFromString();
			string String_file_path = _extension.GetParamResolved("file_path", actionParameters, _modParms, false, string.Empty);
			string String_worksheet = _extension.GetParamResolved("worksheet", actionParameters, _modParms, false, string.Empty);
			if (!string.IsNullOrEmpty(String_save_success_to))
			{
				_extension.SetVariable(String_save_success_to, true);
			}
			if (string.IsNullOrEmpty(String_worksheet))
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_worksheet_not_specified", "You have to specify the parameter worksheet"), null);
				return;
			}
			ExcelPackage excelPackage;
			try
			{
				excelPackage = GetPackageFromCache(String_file_path);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, InnerException.Message, InnerException);
				return;
			}
			// Existence is checked with case-sensitive Equals before Delete, so a missing name
			// produces the localized not-found message.
			if (!excelPackage.Workbook.Worksheets.Any((ExcelWorksheet sheet) => sheet.Name.Equals(String_worksheet)))
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, 
					I18N.AddWrapperWithDefault("i18n_office_error_worksheet_not_found", "The document does not contain a worksheet with the name \"{0}\"",
                                                                                                String_worksheet), null);
				return;
			}
			// Deletes by name; the change exists only in memory until SaveDocument.
			excelPackage.Workbook.Worksheets.Delete(String_worksheet);
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{E4A87A7C-D1FE-43DC-8F88-108BCFB9C9AF}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT
			, Check = "Excel to XML" 
			, Parameters = "save_error_to,save_success_to,report_error,save_result_to,save_result_to_file,file_path,row_from,row_to,column_from,column_to,address,worksheets,worksheets_separator,clean_cell_values"
            , LicKey = "General")]
		public void ExcelToXML(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			string string_save_result_to = _extension.GetParamResolved("save_result_to", actionParams, _modParms, false, string.Empty);
			// The value is trimmed, so text made only of spaces counts as no file.
			string string_save_result_to_file = _extension.GetParamResolved("save_result_to_file", actionParams, _modParms, false, string.Empty).Trim();
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();
			string string_file_path = _extension.GetParamResolved("file_path", actionParams, _modParms, false, string.Empty);
			string string_worksheets = _extension.GetParamResolved("worksheets", actionParams, _modParms, false, string.Empty);
			string string_worksheet_separator = _extension.GetParamResolved("worksheets_separator", actionParams, _modParms, false, string.Empty);
			string string_row_from = _extension.GetParamResolved("row_from", actionParams, _modParms, false, string.Empty);
			string string_row_to = _extension.GetParamResolved("row_to", actionParams, _modParms, false, string.Empty);
			string string_column_from = _extension.GetParamResolved("column_from", actionParams, _modParms, false, string.Empty);
			string string_column_to = _extension.GetParamResolved("column_to", actionParams, _modParms, false, string.Empty);
			string string_address = _extension.GetParamResolved("address", actionParams, _modParms, false, string.Empty);
			bool bool_clean_cell = _extension.GetParamResolved("clean_cell_values", actionParams, _modParms, false, "false").BoolFromString();
			
			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelPackage package;
			try
			{
				package = GetPackageFromCache(string_file_path);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}
			List<string> sheetList = new List<string>();

			// The separator must be exactly one character. An empty value means a comma, and
			// char.Parse throws on two or more characters (for example "; "), which ends the
			// action with an error.
			char worksheetSeparator;
			if (string.IsNullOrEmpty(string_worksheet_separator))
			{
				worksheetSeparator = ',';
			}
			else
			{
				try
				{
					worksheetSeparator = char.Parse(string_worksheet_separator);
				}
				catch (Exception InnerException2)
				{
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException2.Message, InnerException2);
					return;
				}
			}
			
			IEnumerable<ExcelWorksheet> worksheets;
			if (!string.IsNullOrEmpty(string_worksheets))
			{
				// Names are kept exactly as split, with no trimming. With the default comma,
				// "Sheet1, Sheet2" yields " Sheet2", which does not match a sheet named Sheet2.
				foreach (string split_worksheets in string_worksheets.Split(worksheetSeparator))
				{
					sheetList.Add(split_worksheets);
				}

				// Results follow workbook order, not list order: asking for "B,A" exports A first
				// if A comes first in the workbook. The query is lazy and is evaluated again by
				// the count below and by the export loop.
				worksheets = package.Workbook.Worksheets.Where((ExcelWorksheet sheet) => sheetList.Contains(sheet.Name));

				try
				{
					// Fewer matches than names means some names were not found. The missing names
					// are joined with the separator for the message: with list A,B,C and only A
					// present, the message lists "B , C".
					if (worksheets.Count() < sheetList.Count())
					{
						List<string> allWorksheets = worksheets.Select(w => w.Name).ToList();
						String missingWorksheets = $"{String.Join($" {worksheetSeparator} ", sheetList.Where(sheet => !allWorksheets.Contains(sheet)).ToArray())}";
				
						throw new ArgumentException(string.Format(I18N.L10NEx("i18n_office_error_worksheet_not_found", "The worksheet/s [{0}] were not found in the excel file."), missingWorksheets));
					}
				}
				catch (Exception exception)
				{
					// Only the message is passed here, with no exception attached.
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, exception.Message, null);
					return;
				}
			}
			else
			{
				worksheets = package.Workbook.Worksheets;
			}

			// Output shape: a root element holding one sheet element per worksheet with a name
			// attribute. Each sheet holds row elements whose id is the row number, and each row
			// holds item elements whose column attribute is the column number and which carry the
			// cell value.
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.AppendChild(xmldoc.CreateElement("root"));

			foreach (ExcelWorksheet excelWorksheet in worksheets)
			{
				XmlElement xe = xmldoc.Child("sheet", "", xmldoc.Attr("name", excelWorksheet.Name));

				int from_row;
				int from_column;
				int to_row;
				int to_column;
				try
				{
					// Without an address, each bound defaults on its own: rows and columns start
					// at 1 and end at the sheet's used range. Example: data in A1:C5 with row_from
					// "2" gives rows 2 to 5 and columns 1 to 3. An empty sheet has no Dimension,
					// so both ends fall back to 1 and only A1 is scanned.
					if (string.IsNullOrEmpty(string_address))
					{
						from_row = GetIntegerValue(string_row_from, 1);
						from_column = GetIntegerValue(string_column_from, 1);
						to_row = GetIntegerValue(string_row_to, excelWorksheet.Dimension?.End?.Row ?? 1);
						to_column = GetIntegerValue(string_column_to, excelWorksheet.Dimension?.End?.Column ?? 1);
					}
					else
					{
						// An address overrides all four row and column parameters and is applied
						// to every selected sheet.
						ExcelRange excelRange = excelWorksheet.Cells[string_address];
						from_row = excelRange.Start.Row;
						from_column = excelRange.Start.Column;
						to_row = excelRange.End.Row;
						to_column = excelRange.End.Column;
					}
				}
				catch (Exception InnerException3)
				{
					// A bad number or address stops the whole export; no result variable is set
					// and no file is written.
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException3.Message, InnerException3);
					return;
				}
				
				// Bounds are inclusive. If a from value exceeds its to value the loop does not
				// run, and the sheet element stays empty.
				for (int i = from_row; i <= to_row; i++)
				{
					XmlElement xmlElement = xmldoc.Child("row", "", xmldoc.Attr("id", i.ToString()));
					for (int j = from_column; j <= to_column; j++)
					{
						try
						{
							// Empty cells have a null Value and produce no item, so the column
							// numbers in the output can skip values.
							string obj = excelWorksheet.Cells[i, j].Value?.ToString();
							if (obj != null)
							{
								if (bool_clean_cell)
								{
									// Trims both ends, then replaces each pair of spaces with one
									// in a single pass, so four spaces inside the text become two.
									obj = obj.Trim().Replace("  ", " ");
								}

								xmlElement.AppendChild(xmldoc.Child("item", obj, xmldoc.Attr("column", j.ToString())));
							}
						}
						catch (Exception InnerException4)
						{
							_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException4.Message, InnerException4);
							return;
						}
					}

					// Rows with no non-empty cell are left out, but the rows that are kept still
					// carry their real row number in id.
					if (xmlElement.HasChildNodes)
					{
						xe.AppendChild(xmlElement);
					}
				}

				xmldoc.DocumentElement.AppendChild(xe);
			}

			if (!string.IsNullOrEmpty(string_save_result_to))
			{
				// The named variable receives the name of a second variable, and that second
				// variable holds the XML text. Example: save_result_to "res" sets res to "res_"
				// and sets res_ to the document.
				_extension.SetVariable(string_save_result_to, string_save_result_to + "_");
				_extension.SetVariable(string_save_result_to + "_", xmldoc.OuterXml);
			}

			if (!string.IsNullOrEmpty(string_save_result_to_file))
			{
				try
				{
					// A save failure is reported after the result variable has already been set.
					xmldoc.Save(string_save_result_to_file);
				}
				catch (Exception InnerException5)
				{
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException5.Message, InnerException5);
				}
			}
		}
		
		/// <summary>
		/// Parses an optional integer and returns defaultValue for null or empty text. int.Parse
		/// accepts surrounding whitespace, so " 7 " works, but "7.0" or "abc" throws a
		/// FormatException that carries the original text. The caller in ExcelToXML catches it and
		/// reports it.
		/// </summary>
		private int GetIntegerValue(string intString, int defaultValue)
		{
			if (!string.IsNullOrEmpty(intString))
			{
				try
				{
					return int.Parse(intString);
				}
				catch (Exception InnerException)
				{
					throw new FormatException("Unable to convert the string '" + intString + "' to an integer.", InnerException);
				}
			}

			return defaultValue;
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(	Id = "{F22CEB2F-D91D-4C35-A17B-A379C7DDCE01}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT
			, Check = "Get Cell Content" 
			, Parameters = "save_error_to,save_success_to,report_error,save_result_to,file_path,column,row,worksheet,address,save_rich_text_to"
            , LicKey = "General"
		)]
		public void GetCellContent(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			string string_save_result_to = _extension.GetParamResolved("save_result_to", actionParams, _modParms, false, string.Empty);
			string string_save_rich_text_to = _extension.GetParamResolved("save_rich_text_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			object content;
			try
			{
				// Throws for a document that is not open, an unknown worksheet or an unusable
				// address; all of these are reported here.
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}

			// An empty cell yields an empty string instead of null, so the result variable is
			// always given a value.
			content = excelRange.Value ?? string.Empty;

			if (!string.IsNullOrEmpty(string_save_result_to))
			{
				_extension.SetVariable(string_save_result_to, content);
			}

			// Rich text is exported only when the cell actually holds rich text; otherwise
			// save_rich_text_to is left untouched.
			if (!string.IsNullOrEmpty(string_save_rich_text_to) && excelRange.IsRichText)
			{
				List<RichTextSegment> richTextSegments = new List<RichTextSegment>(excelRange.RichText.Count);

				int index = 0;
				foreach (ExcelRichText excelRichText in excelRange.RichText)
				{
					RichTextSegment segment = RichTextSegment.CreateFrom(excelRichText, index);
					// A fully transparent colour value is treated as the run having no colour of
					// its own, so the cell's font colour fills in, with Black passed as the
					// fallback.
					if (segment.FontColor.Equals("#00000000"))
					{
						segment.FontColor = excelRange.Style.Font.Color.Rgb
							.ToSystemDrawingColor(System.Drawing.Color.Black).ToString(null);
					}

					if (string.IsNullOrEmpty(segment.FontName))
					{
						segment.FontName = excelRange.Style.Font.Name;
					}
                    
					// A size of effectively zero means the run has no size of its own, so the
					// cell's font size is used instead.
					if (Math.Abs(segment.FontSize) < 0.00001)
					{
						segment.FontSize = excelRange.Style.Font.Size;
					}

					richTextSegments.Add(segment);
					// index records each run's position, starting at 0, so the serialized list
					// keeps the runs in order.
					index++;
				}

				// Serializes the list and stores it through the same two-variable indirection as
				// the other XML results.
				var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<RichTextSegment>));
				using (var writer = new StringWriter())
				{
					serializer.Serialize(writer, richTextSegments);
					_extension.SetVariable(string_save_rich_text_to, string_save_rich_text_to + "_");
					_extension.SetVariable(string_save_rich_text_to + "_", writer.ToString());
				}
			}
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(	
			Id = "{9B19BDA4-4A8F-4576-80CF-B64DA48F2C65}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT 
			, Check = "Set Cell Content" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path,column,row,worksheet,address,value,calculate_formulas,rich_text"
            , LicKey = "General"
		)]
		public void SetCellContent(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			string string_file_path = _extension.GetParamResolved("file_path", actionParams, _modParms, false, string.Empty);
			string string_value = _extension.GetParamResolved("value", actionParams, _modParms, false, string.Empty);
			bool bool_calculate_formulas = _extension.GetParamResolved("calculate_formulas", actionParams, _modParms, false, "false").BoolFromString();
			string string_rich_text = _extension.GetParamResolved("rich_text", actionParams, _modParms, false, string.Empty);

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			try
			{
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}

			if (string.IsNullOrEmpty(string_rich_text))
			{
				// A leading = marks a formula. The sign is stripped because EPPlus stores formulas
				// without it: "=SUM(A1:A3)" becomes Formula "SUM(A1:A3)". Any other text, numbers
				// included, is stored as a string value.
				if (string_value.StartsWith("="))
				{
					excelRange.Formula = string_value.Substring(1);
				}
				else
				{
					excelRange.Value = string_value;
				}
			}
			else
			{
				// When rich_text is given, it replaces value entirely, and value is not used on
				// this path.
				var deserializer = new System.Xml.Serialization.XmlSerializer(typeof(List<RichTextSegment>));

				List<RichTextSegment> richTextSegments;
				try
				{
					// GetXmlDocument is tried first. When it returns null, the text itself is
					// parsed as the serialized segment list.
					XmlDocument xmlDocument = _extension.GetXmlDocument(string_rich_text, false, activity, null);
					if (xmlDocument != null)
					{
						using (XmlNodeReader reader = new XmlNodeReader(xmlDocument.DocumentElement))
						{
							richTextSegments = (List<RichTextSegment>)deserializer.Deserialize(reader);
						}
					}
					else
					{
						using (StringReader reader = new StringReader(string_rich_text))
						{
							richTextSegments = (List<RichTextSegment>)deserializer.Deserialize(reader);
						}
					}
				}
				catch (Exception InnerException)
				{
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
					return;
				}

				// Existing runs are cleared so the cell ends up with exactly the deserialized
				// segments, in list order. Each run is created with its text and then given the
				// segment's formatting through MergeInto.
				excelRange.IsRichText = true;
				excelRange.RichText.Clear();
				foreach (RichTextSegment segment in richTextSegments)
				{
					ExcelRichText richText = excelRange.RichText.Add(segment.Text);
					segment.MergeInto(richText);
				}
			}

			if (bool_calculate_formulas)
			{
				// Recalculation covers the whole workbook named by file_path and runs after the
				// write.
				ExcelPackage excelPackage = GetPackageFromCache(string_file_path);
				excelPackage.Workbook.Calculate();
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{EBED4897-B6AE-4E3C-A114-0E360849CFAE}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "Get Cell Font Style"
			, Parameters = "save_error_to,save_success_to,report_error,file_path,column,row,worksheet,address,save_result_to"
            , LicKey = "General"
		)]
		public void GetCellFontStyle(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_result_to = _extension.GetParamResolved("save_result_to", actionParams, _modParms, false, string.Empty);
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			try
			{
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}

			// Describes the range's font as a single segment. Index is -1 because the style does
			// not come from one of the cell's rich-text runs, Text is the cell's formatted display
			// text, and Black is the fallback colour when none is set.
			RichTextSegment style = new RichTextSegment()
			{
				FontColor = excelRange.Style.Font.Color.Rgb.ToSystemDrawingColor(System.Drawing.Color.Black).ToString(null),
				FontName = excelRange.Style.Font.Name,
				FontSize = excelRange.Style.Font.Size,
				Index = -1,
				IsBold = excelRange.Style.Font.Bold,
				IsItalic = excelRange.Style.Font.Italic,
				IsStrikethrough = excelRange.Style.Font.Strike,
				IsUnderlined = excelRange.Style.Font.UnderLine,
				PreserveSpaces = "preserve",
				Text = excelRange.Text,
				VerticalAlignment = excelRange.Style.Font.VerticalAlign
			};

			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(RichTextSegment));
			using (var writer = new StringWriter())
			{
				serializer.Serialize(writer, style);
				// The serialization happens even without save_result_to, but the result is stored
				// only when that parameter is given.
				if (!string.IsNullOrEmpty(string_save_result_to))
				{
					_extension.SetVariable(string_save_result_to, string_save_result_to + "_");
					_extension.SetVariable(string_save_result_to + "_", writer.ToString());
				}
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{B9F6A92D-649B-43D9-8015-29A8DB22BF7A}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "Get Cell Style"
			, Parameters = "save_error_to,save_success_to,report_error,file_path,column,row,worksheet,address,save_result_to"
            , LicKey = "General"
		)]
		public void GetCellStyle(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_result_to = _extension.GetParamResolved("save_result_to", actionParams, _modParms, false, string.Empty);
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			try
			{
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}

			// The diagonal border also carries the up and down flags, so it is built separately
			// and then placed into the document.
			XElement xEleDiagonal = GetBorderElement("Diagonal", excelRange.Style.Border.Diagonal);
			xEleDiagonal.Add(new XElement("Up", excelRange.Style.Border.DiagonalUp));
			xEleDiagonal.Add(new XElement("Down", excelRange.Style.Border.DiagonalDown));

			// Result shape: CellStyle containing BackgroundColor (with a white fallback), Border
			// with Top, Right, Bottom, Left and Diagonal children, HorizontalAlignment and
			// WrapText. It is stored through the two-variable indirection.
			XDocument document = new XDocument(
				new XElement("CellStyle",
					new XElement("BackgroundColor",
						excelRange.Style.Fill.BackgroundColor.Rgb.ToSystemDrawingColor(System.Drawing.Color.White).ToString(null)),
					new XElement("Border",
						GetBorderElement("Top", excelRange.Style.Border.Top),
						GetBorderElement("Right", excelRange.Style.Border.Right),
						GetBorderElement("Bottom", excelRange.Style.Border.Bottom),
						GetBorderElement("Left", excelRange.Style.Border.Left),
						xEleDiagonal),
					new XElement("HorizontalAlignment", excelRange.Style.HorizontalAlignment),
					new XElement("WrapText", excelRange.Style.WrapText)
				)
			);

			if (!string.IsNullOrEmpty(string_save_result_to))
			{
				_extension.SetVariable(string_save_result_to, string_save_result_to + "_");
				_extension.SetVariable(string_save_result_to + "_", document.ToString());
			}
		}

		/// <summary>
		/// Each border becomes an element holding its style name and its colour, with Black as the
		/// fallback when the border has no colour.
		/// </summary>
		private static XElement GetBorderElement(string name, ExcelBorderItem border)
		{
			return new XElement(name,
				new XElement("Style", border.Style.ToString()),
				new XElement("Color", border.Color.Rgb.ToSystemDrawingColor(System.Drawing.Color.Black).ToString(null)));
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{FE838F26-6F94-4D30-99D7-0DE7A4636B40}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "Set Cell Style"
			, Parameters = "save_error_to,save_success_to,report_error,file_path,column,row,worksheet,address,background_color,font_color,border_style,border_color,border,border_diagonal_draw_up,border_diagonal_draw_down,horizontal_alignment,number_format,size_width,size_height,wrap_text"
            , LicKey = "General"
		)]
		public void SetCellStyle(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();
			string string_background_color = _extension.GetParamResolved("background_color", actionParams, _modParms, false, string.Empty);
			string string_font_color = _extension.GetParamResolved("font_color", actionParams, _modParms, false, string.Empty);
			string string_border_style = _extension.GetParamResolved("border_style", actionParams, _modParms, false, string.Empty);
			string string_border_color = _extension.GetParamResolved("border_color", actionParams, _modParms, false, string.Empty);
			string string_border = _extension.GetParamResolved("border", actionParams, _modParms, false, string.Empty);
			bool bool_border_diagonal_draw_up = _extension.GetParamResolved("border_diagonal_draw_up", actionParams, _modParms, false, "false").BoolFromString();
			bool bool_border_diagonal_draw_down = _extension.GetParamResolved("border_diagonal_draw_down", actionParams, _modParms, false, "false").BoolFromString();
			string string_horizontal_alignment = _extension.GetParamResolved("horizontal_alignment", actionParams, _modParms, false, string.Empty);
			string string_number_format = _extension.GetParamResolved("number_format", actionParams, _modParms, false, string.Empty);
			string string_size_width = _extension.GetParamResolved("size_width", actionParams, _modParms, false, string.Empty);
			string string_size_height = _extension.GetParamResolved("size_height", actionParams, _modParms, false, string.Empty);
			string string_wrap_text = _extension.GetParamResolved("wrap_text", actionParams, _modParms, false, string.Empty);

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			try
			{
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception innerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, innerException.Message, innerException);
				return;
			}

			// Settings are applied in order and each takes effect immediately, so if a later step
			// fails or returns early, the earlier changes stay on the range.
			try
			{
				if (!string.IsNullOrEmpty(string_background_color))
				{
					// The range's current background colour, or White when it has none, is passed
					// to the conversion as the fallback.
					System.Drawing.Color rgb = string_background_color.ToSystemDrawingColor(excelRange.Style.Fill.BackgroundColor.Rgb
						.ToSystemDrawingColor(System.Drawing.Color.White));

					// The fill pattern is set to solid first, because EPPlus accepts a background
					// colour only when the cell has a fill pattern.
					excelRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
					excelRange.Style.Fill.BackgroundColor.SetColor(rgb);
				}
				if (!string.IsNullOrEmpty(string_font_color))
				{
					excelRange.Style.Font.Color.SetColor(string_font_color.ToSystemDrawingColor(excelRange.Style.Font.Color.Rgb.ToSystemDrawingColor(System.Drawing.Color.Black)));
				}

				// Either a border style or a border colour turns border drawing on, and the
				// missing one keeps its default of Medium or black. Enum.TryParse here is
				// case-sensitive, so "Thin" parses but "thin" does not.
				bool boolBorder = false;
				ExcelBorderStyle borderStyle = ExcelBorderStyle.Medium;
				if (!string.IsNullOrEmpty(string_border_style))
				{
					boolBorder = true;
					if (!Enum.TryParse(string_border_style, out borderStyle))
					{
						throw new ArgumentException(string.Format(I18N.L10NEx("i18n_office_error_unknown_border_style", "The border style \"{0}\" is not valid"), string_border_style), "border_style");
					}
				}

				var borderColor = System.Drawing.Color.Black;
				if (!string.IsNullOrEmpty(string_border_color))
				{
					boolBorder = true;
					borderColor = string_border_color.ToSystemDrawingColor(System.Drawing.Color.Black);
				}

				if (boolBorder)
				{
					// With no border name, the style is drawn around the outer edge of the whole
					// range. With a name, only that side is set, for every cell in the range.
					if (string.IsNullOrEmpty(string_border))
					{
						excelRange.Style.Border.BorderAround(borderStyle, borderColor);
					}
					else
					{
						switch (string_border.ToLower())
						{
							case BORDER_TOP:
								excelRange.Style.Border.Top.Style = borderStyle;
								excelRange.Style.Border.Top.Color.SetColor(borderColor);
								break;
							case BORDER_RIGHT:
								excelRange.Style.Border.Right.Style = borderStyle;
								excelRange.Style.Border.Right.Color.SetColor(borderColor);
								break;
							case BORDER_BOTTOM:
								excelRange.Style.Border.Bottom.Style = borderStyle;
								excelRange.Style.Border.Bottom.Color.SetColor(borderColor);
								break;
							case BORDER_LEFT:
								excelRange.Style.Border.Left.Style = borderStyle;
								excelRange.Style.Border.Left.Color.SetColor(borderColor);
								break;
							case BORDER_DIAGONAL:
								excelRange.Style.Border.Diagonal.Style = borderStyle;
								excelRange.Style.Border.Diagonal.Color.SetColor(borderColor);
								// The diagonal draw flags are applied only here, for the diagonal
								// border; with any other border name they are not used.
								excelRange.Style.Border.DiagonalUp = bool_border_diagonal_draw_up;
								excelRange.Style.Border.DiagonalDown = bool_border_diagonal_draw_down;
								break;
							default:
								_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unknonw_border", "No border with the name \"{0}\" is specified", string_border), null);
								return;
						}
					}
				}

				if (!string.IsNullOrEmpty(string_horizontal_alignment))
				{
					// Needs a case-sensitive enum name such as Center or Left. An unknown name
					// stops the remaining settings from being applied.
					if (Enum.TryParse(string_horizontal_alignment, out ExcelHorizontalAlignment result))
					{
						excelRange.Style.HorizontalAlignment = result;
					}
					else
					{
						_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unknown_horizontal_alignment", "The horizontal alignment \"{0}\" is unknown", string_horizontal_alignment), null);
						return;
					}
				}

				if (!string.IsNullOrEmpty(string_number_format))
				{
					excelRange.Style.Numberformat.Format = string_number_format;
				}
				// Width is set on every column the range spans, so range B2:D4 sets columns 2, 3
				// and 4. double.TryParse uses the current culture, so the decimal separator
				// depends on the machine.
				if (!string.IsNullOrEmpty(string_size_width))
				{
					if (double.TryParse(string_size_width, out var result2))
					{
						int start = excelRange.Start.Column;
						for (int columnIndex = start; columnIndex <= excelRange.End.Column; columnIndex++)
						{
							excelRange.Worksheet.Column(columnIndex).Width = result2;
						}
					}
					else
					{
						_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, $"The width \"{string_size_width}\" can not be parsed to a double precision number", null);
						return;
					}
				}
				// Height likewise goes to every row the range spans, rows 2 to 4 for B2:D4.
				if (!string.IsNullOrEmpty(string_size_height))
				{
					if (double.TryParse(string_size_height, out var result3))
					{
						int start = excelRange.Start.Row;
						for (int rowIndex = start; rowIndex <= excelRange.End.Row; rowIndex++)
						{
							excelRange.Worksheet.Row(rowIndex).Height = result3;
						}
					}
					else
					{
						_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, $"The height \"{string_size_height}\" can not be parsed to a double precision number", null);
						return;
					}
				}
				

				if (!string.IsNullOrEmpty(string_wrap_text))
				{
					// Applied only when given; an empty value keeps the existing wrap setting.
					excelRange.Style.WrapText = string_wrap_text.BoolFromString();
				}
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{BEB6603C-8D57-49F5-BEEC-03EDBBB959AF}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "Add/Set Cell Segment"
			, Parameters = "save_error_to,save_success_to,report_error,file_path,column,row,worksheet,address,index,preserve_spaces,font_name,is_bold,font_color,is_italic,is_underlined,is_strikethrough,font_size,vertical_alignment,text,mode"
            , LicKey = "General"
		)]
		public void AddSetCellSegment(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
			Dictionary<string, ActionParam> _modParms = modParams;

			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			// The defaults describe a plain run: append mode, spaces preserved, opaque black, size
			// 11 and no vertical alignment.
			string string_mode = _extension.GetParamResolved("mode", actionParams, _modParms, false, MODE_APPEND);
			bool bool_preserve_spaces = _extension.GetParamResolved("preserve_spaces", actionParams, _modParms, false, "true").BoolFromString();
			string string_index = _extension.GetParamResolved("index", actionParams, _modParms, false, string.Empty);
			string string_font_name = _extension.GetParamResolved("font_name", actionParams, _modParms, false, string.Empty);
			bool bool_is_bold = _extension.GetParamResolved("is_bold", actionParams, _modParms, false, "false").BoolFromString();
			string string_font_color = _extension.GetParamResolved("font_color", actionParams, _modParms, false, "#FF000000");
			bool bool_is_italic = _extension.GetParamResolved("is_italic", actionParams, _modParms, false, "false").BoolFromString();
			bool bool_is_underlined = _extension.GetParamResolved("is_underlined", actionParams, _modParms, false, "false").BoolFromString();
			bool bool_is_strikethrough = _extension.GetParamResolved("is_strikethrough", actionParams, _modParms, false, "false").BoolFromString();
			string string_font_size = _extension.GetParamResolved("font_size", actionParams, _modParms, false, "11");
			string string_vertical_alignment = _extension.GetParamResolved("vertical_alignment", actionParams, _modParms, false, "None");
			string string_text = _extension.GetParamResolved("text", actionParams, _modParms, false, string.Empty);

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			try
			{
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception innerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, innerException.Message, innerException);
				return;
			}

			try
			{
				// float.Parse follows the current culture and throws on bad text, which the outer
				// catch reports.
				float font_size_float = float.Parse(string_font_size);
				// The alignment must name an ExcelVerticalAlignmentFont member with exact case;
				// the default "None" parses.
				if (!Enum.TryParse(string_vertical_alignment, out ExcelVerticalAlignmentFont alignmentFont))
				{
					_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unknown_vertical_alignment", "The vertical alignment \"{0}\" is unknown", string_vertical_alignment), null);
					return;
				}
				RichTextSegment segment = new RichTextSegment()
				{
					PreserveSpaces = bool_preserve_spaces ? "preserve" : "default",
					FontName = string_font_name,
					IsBold = bool_is_bold,
					FontColor = string_font_color,
					IsItalic = bool_is_italic,
					IsUnderlined = bool_is_underlined,
					IsStrikethrough = bool_is_strikethrough,
					FontSize = font_size_float,
					VerticalAlignment = alignmentFont,
					Text = string_text
				};

				ExcelRichText richText;
				// Append ignores index, while insert and replace need it. int.Parse runs before
				// the mode is checked, so an unknown mode with an empty index is reported as a
				// parse error rather than as an unknown mode.
				if (MODE_APPEND.Equals(string_mode, StringComparison.InvariantCultureIgnoreCase))
				{
					richText = excelRange.RichText.Add(segment.Text);
				}
				else
				{
					int index = int.Parse(string_index);
					if (MODE_INSERT.Equals(string_mode, StringComparison.InvariantCultureIgnoreCase))
					{
						// Insert places the new run before the one currently at index.
						richText = excelRange.RichText.Insert(index, segment.Text);
					}
					else if (MODE_REPLACE.Equals(string_mode, StringComparison.InvariantCultureIgnoreCase))
					{
						// Replace removes the run at index and inserts the new one in the same
						// place: runs [a, b, c] with index 1 become [a, new, c].
						excelRange.RichText.RemoveAt(index);
						richText = excelRange.RichText.Insert(index, segment.Text);
					}
					else
					{
						_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unknown_mode", "The mode \"{0}\" is unknown", string_mode), null);
						return;
					}
				}

				// The run is created with text only; the segment's font and flags are copied onto
				// it afterwards.
				segment.MergeInto(richText);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(	
			Id = "{9027D8EC-BA16-4102-B1C5-DE116837796C}" 
			, Category = "Office Documents" 
			, Subject = SUBJECT 
			, Check = "Merge Cells" 
			, Parameters = "save_error_to,save_success_to,report_error,file_path,worksheet,address,row_from,column_from,row_to,column_to"
            , LicKey = "General"
		)]
		public void MergeCells(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();

			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}

			ExcelRange excelRange;
			try
			{
				// Accepts the same addressing as the other cell actions, including the four
				// from/to parameters.
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}

			// Merges the whole range into one cell in memory; the change reaches disk on
			// SaveDocument.
			excelRange.Merge = true;
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{F516ABFA-83AC-40CA-A540-F0EDAF8A37DB}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "Add Image"
			, Parameters = "save_error_to,save_success_to,report_error,file_path,image_path,worksheet,address,row,column,hyperlink,size_width,size_height,border_color,border_style,border_width,image_id"
            , LicKey = "General"
		)]
		public void AddImage(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
			Dictionary<string, ActionParam> _modParms = modParams;
			string string_save_error_to = _extension.GetParamResolved("save_error_to", actionParams, _modParms, false, string.Empty);
			string string_save_success_to = _extension.GetParamResolved("save_success_to", actionParams, _modParms, false, string.Empty);
			bool bool_report_error = _extension.GetParamResolved("report_error", actionParams, _modParms, false, "false").BoolFromString();
			// This variable holds the image file, read from image_path. The workbook itself is
			// found from file_path inside GetAddressedCells.
			string string_file_path = _extension.GetParamResolved("image_path", actionParams, _modParms, false, string.Empty);
			string string_hyperlink = _extension.GetParamResolved("hyperlink", actionParams, _modParms, false, string.Empty);
			string string_size_width = _extension.GetParamResolved("size_width", actionParams, _modParms, false, string.Empty);
			string string_size_height = _extension.GetParamResolved("size_height", actionParams, _modParms, false, string.Empty);
			string string_border_style = _extension.GetParamResolved("border_style", actionParams, _modParms, false, string.Empty);
			string string_border_color = _extension.GetParamResolved("border_color", actionParams, _modParms, false, string.Empty);
			string string_border_width = _extension.GetParamResolved("border_width", actionParams, _modParms, false, string.Empty);
			string string_image_id = _extension.GetParamResolved("image_id", actionParams, _modParms, false, string.Empty);
			if (!string.IsNullOrEmpty(string_save_success_to))
			{
				_extension.SetVariable(string_save_success_to, true);
			}
			ExcelRange excelRange;
			try
			{
				excelRange = GetAddressedCells(actionParams, _modParms);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException.Message, InnerException);
				return;
			}
			try
			{
				// Loads the image from disk; a missing or unreadable file throws, and the outer
				// catch reports it.
				Image image = Image.FromFile(string_file_path);
				// image_id becomes the drawing's name, which RemoveImage later uses to find it. A
				// hyperlink is attached only when given, and it must be an absolute URI or the Uri
				// constructor throws.
				ExcelPicture excelPicture = excelRange.Worksheet.Drawings.AddPicture(string_image_id, image, string.IsNullOrEmpty(string_hyperlink) ? null : new Uri(string_hyperlink));
				// SetPosition takes a zero-based row and column with offsets, which puts the
				// picture's top-left corner on the range's first cell. Example: address C5 gives
				// row 4, column 2 and offsets 0.
				excelPicture.SetPosition(excelRange.Start.Row - 1, 0, excelRange.Start.Column - 1, 0);
				int width;
				int height;
				// Size changes only when both width and height are given. With only one of them
				// the picture keeps its own size.
				if (!string.IsNullOrEmpty(string_size_width) && !string.IsNullOrEmpty(string_size_height))
				{
					try
					{
						width = int.Parse(string_size_width);
						height = int.Parse(string_size_height);
					}
					catch (Exception InnerException2)
					{
						_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, "Unable to convert the width and height to an integer.", InnerException2);
						return;
					}
					excelPicture.SetSize(width, height);
				}
				// Border colour and width are applied only when border_style is present and names
				// an eLineStyle member with exact case. A width that does not parse is skipped
				// without an error.
				if (!string.IsNullOrEmpty(string_border_style))
				{
					if (!Enum.TryParse<eLineStyle>(string_border_style, out var result))
					{
						_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_unknown_border_style", 
                                                                                                                                                          "The border style \"{0}\" is not valid", string_border_style), null);
						return;
					}
					excelPicture.Border.LineStyle = result;
					excelPicture.Border.Fill.Color = string_border_color.ToSystemDrawingColor(System.Drawing.Color.Black);
					if (!string.IsNullOrEmpty(string_border_width) && int.TryParse(string_border_width, out var result2))
					{
						excelPicture.Border.Width = result2;
					}
				}
			}
			catch (Exception InnerException3)
			{
				_extension.HandleError(activity, actionParamsIndex, string_save_success_to, string_save_error_to, bool_report_error, InnerException3.Message, InnerException3);
			}
		}


		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{1CF59BFC-6FB8-4FA4-9095-DF87B27BEE15}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "Remove Image"
			, Parameters = "save_error_to,save_success_to,report_error,file_path,worksheet,image_id"
            , LicKey = "General"
		)]
		public void RemoveImage(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int num = _extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> actionParameters = activity.Implementations[num].ActionParameters;
			Dictionary<string, ActionParam> _modParms = modParams;
			string String_save_error_to = _extension.GetParamResolved("save_error_to", actionParameters, _modParms, false, string.Empty);
			string String_save_success_to = _extension.GetParamResolved("save_success_to", actionParameters, _modParms, false, string.Empty);
			bool Bool_report_error = _extension.GetParamResolved("report_error", actionParameters, _modParms, false, "false").BoolFromString();
			string String_file_path = _extension.GetParamResolved("file_path", actionParameters, _modParms, false, string.Empty);
			string String_worksheet = _extension.GetParamResolved("worksheet", actionParameters, _modParms, false, string.Empty);
			string String_image_id = _extension.GetParamResolved("image_id", actionParameters, _modParms, false, string.Empty);
			if (!string.IsNullOrEmpty(String_save_success_to))
			{
				_extension.SetVariable(String_save_success_to, true);
			}
			ExcelPackage packageFromCache;
			try
			{
				packageFromCache = GetPackageFromCache(String_file_path);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, InnerException.Message, InnerException);
				return;
			}
			ExcelWorksheet excelWorksheet;
			try
			{
				// First throws when no sheet has exactly this name, and that exception is turned
				// into the not-found message below.
				excelWorksheet = packageFromCache.Workbook.Worksheets.First((ExcelWorksheet sheet) => sheet.Name.Equals(String_worksheet));
			}
			catch (Exception argumentException)
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, I18N.AddWrapperWithDefault("i18n_office_error_worksheet_not_found", "The document does not contain a worksheet with the name \"{0}\"", 
                                                                                                                                         String_worksheet), argumentException);
				return;
			}
			try
			{
				// Removes the drawing named image_id, which is the name AddImage gave it.
				excelWorksheet.Drawings.Remove(String_image_id);
			}
			catch (Exception InnerException)
			{
				_extension.HandleError(activity, num, String_save_success_to, String_save_error_to, Bool_report_error, InnerException.Message, InnerException);
			}
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(
			Id = "{F48581E9-182D-448D-84DF-FD5C33773267}"
			, Category = "Office Documents"
			, Subject = SUBJECT
			, Check = "AutomaticCleanup"
			, Parameters = ""
            , LicKey = "General"
		)]
		public void AutomaticCleanup(bool dummy, string context = null)
		{
			// Runs only when context contains SUBJECT; a null context or any other context returns
			// at once.
			if (context == null || !context.Contains(SUBJECT)) return;

		    _extension.LoggInfo("WorkflowExtension_Excel: AutomaticCleanup");

            try
		    {
		        // Logs every path still open, then drops them all without saving, so unsaved edits
		        // are discarded.
		        foreach (var item in _openDocuments)
		        {
		            _extension.LoggInfo("WorkflowExtension_Excel: AutomaticCleanup - " + item.Key);
		        }

		        _openDocuments.Clear();
		    }
		    catch
		    {
		        // ignored
		    }
		}

		/// <summary>
		/// Returns the package stored by OpenDocument for exactly this path text. Throws an
		/// ArgumentException for a null or empty path, and a plain Exception when the path was
		/// never opened, was already closed, or was moved to a new key by save_as.
		/// </summary>
		public ExcelPackage GetPackageFromCache(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException(string.Format(I18N.L10NEx("i18n_office_error_missing_file_path", "You have to specify a {0}"), "file_path"), "file_path");
			}

			if (!_openDocuments.ContainsKey(filePath))
			{
				throw new Exception(I18N.L10NEx("i18n_office_error_document_not_loaded", "The document has to be loaded before using this."));
			}

			return _openDocuments[filePath];
		}

		/// <summary>
		/// Resolves the target range with a fixed precedence: address first, then row together with
		/// column, then all four from/to bounds; anything else throws. Example: row "3" and column
		/// "2" give B3, and row_from 1, column_from 1, row_to 2, column_to 3 give A1:C2. Every
		/// failure is thrown for the caller to report.
		/// </summary>
		private ExcelRange GetAddressedCells(Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams)
		{
			string string_file_path = _extension.GetParamResolved("file_path", actionParams, modParams, false, string.Empty);
			string string_row = _extension.GetParamResolved("row", actionParams, modParams, false, string.Empty);
			string string_column = _extension.GetParamResolved("column", actionParams, modParams, false, string.Empty);
			string string_address = _extension.GetParamResolved("address", actionParams, modParams, false, string.Empty);
			string string_worksheet = _extension.GetParamResolved("worksheet", actionParams, modParams, false, string.Empty);
			string string_row_from = _extension.GetParamResolved("row_from", actionParams, modParams, false, string.Empty);
			string string_column_from = _extension.GetParamResolved("column_from", actionParams, modParams, false, string.Empty);
			string string_row_to = _extension.GetParamResolved("row_to", actionParams, modParams, false, string.Empty);
			string string_column_to = _extension.GetParamResolved("column_to", actionParams, modParams, false, string.Empty);

			ExcelPackage package = GetPackageFromCache(string_file_path);

			ExcelWorksheet worksheet;
			try
			{
				// Worksheet names must match exactly, including case. First throws when none
				// matches, and the exception is wrapped in an ArgumentException with the localized
				// message.
				worksheet = package.Workbook.Worksheets.First(sheet => sheet.Name.Equals(string_worksheet));
			}
			catch (Exception e)
			{
				throw new ArgumentException(string.Format(I18N.L10NEx("i18n_office_error_worksheet_not_found", "The document does not contain a worksheet with the name \"{0}\""), string_worksheet), "worksheet", e);
			}

			ExcelRange range;
			if (!string.IsNullOrEmpty(string_address))
			{
				// The address text is handed to EPPlus unchanged, so it may name a single cell or
				// a range such as A1:C3.
				range = worksheet.Cells[string_address];
			}
			else if (!string.IsNullOrEmpty(string_row) && !string.IsNullOrEmpty(string_column))
			{
				int row;
				int column;
				try
				{
					row = int.Parse(string_row);
					column = int.Parse(string_column);
				}
				catch (Exception innerException)
				{
					throw new FormatException("Unable to convert the row and column to an integer.", innerException);
				}

				// Row and column are 1-based EPPlus indices.
				range = worksheet.Cells[row, column];
			}
			else if (!string.IsNullOrEmpty(string_row_from) && !string.IsNullOrEmpty(string_column_from) && !string.IsNullOrEmpty(string_row_to) && !string.IsNullOrEmpty(string_column_to))
			{
				int rowFrom;
				int columnFrom;
				int rowTo;
				int columnTo;
				try
				{
					rowFrom = int.Parse(string_row_from);
					columnFrom = int.Parse(string_column_from);
					rowTo = int.Parse(string_row_to);
					columnTo = int.Parse(string_column_to);
				}
				catch (Exception innerException)
				{
					throw new FormatException("Unable to convert the from and to row and column parameters to an integer.", innerException);
				}

				range = worksheet.Cells[rowFrom, columnFrom, rowTo, columnTo];
			}
			else
			{
				throw new Exception("No valid address for cells specified.");
			}

			return range;
		}
	}
}
