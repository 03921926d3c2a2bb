/*
 * Workflow actions that write values to files, make GUIDs, create and inspect symbolic links,
 * convert between text or files and Base64, and check file sizes against per-extension limits,
 * plus path helpers. The action methods take the index of the active implementation, resolve that
 * implementation's parameters together with modParams, do their work, and report the outcome
 * through the variables they are given, through findings or through HandleError. Initialize must
 * run before any action, because it builds the shared Extension object they all use and resets
 * _maxFileSize. _maxFileSize is the limit table that CheckFileSize fills once per activity GUID.
 * FileExists and LongPath map a path to its \\?\ or \\?\UNC\ form when only that form exists.
 * GetDirectorySize and CheckFileSize read file lengths through FileExists.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using ZALVAVIA.Automator.Globals;
using System.Text.RegularExpressions;
using TZConvert = TimeZoneConverter.TZConvert;
using Microsoft.Win32;
using System.Reflection;
using Common.Logging;
using System.Security.Cryptography;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_General
    {
        #region Method definitions

        /// <summary>
        /// Writes a resolved value to a file, either appending or overwriting, in the encoding
        /// whose registered name matches the encoding parameter ignoring case. A blank or unknown
        /// name falls back to ASCII, which writes characters outside ASCII as '?'.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
          Id = "{31ED659C-293F-4A4B-9A26-2CD54804CDC3}",
          Category = "General",
          Subject = "Files and folders",
          Check = "Write value to file",
        Parameters = "value,save_to_file,is_append,save_success_to,report_error,save_error_to,encoding",
        LicKey = "General"
        )]
        public void WriteValueToFile(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);

            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;

            string value = Extension.GetParamResolved("value", parameters, modParams);
            string saveToFile = Extension.GetParamResolved(P_SAVE_TO_FILE, parameters, modParams).Trim();
            bool isAppend = Misc.BoolFromString(Extension.GetParamResolved("is_append", parameters, modParams,false, "false"));
            string encoding = Extension.GetParamResolved(P_ENCODING, parameters, modParams).Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams,false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();

            // Test runs stop here, after the parameters are resolved, so nothing is written and
            // the success variable is left untouched.
            if (activity.IsTest)
                return;

            // Success is set to "false" before any work, so an early return on an empty file path,
            // or a thrown exception, leaves it reading "false" unless HandleError changes it.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            if (string.IsNullOrEmpty(saveToFile))
                return;

            try
            {
                // The match is made against EncodingInfo.Name, so the parameter must be a name
                // such as "utf-8" or "utf-16". A code page number never matches and leaves ASCII
                // in place.
                var availableEncodings = System.Text.Encoding.GetEncodings();
                System.Text.Encoding enc = System.Text.Encoding.ASCII;
                foreach (var e in availableEncodings)
                {
                    if (e.Name.Equals(encoding, StringComparison.InvariantCultureIgnoreCase))
                    {
                        enc = e.GetEncoding();
                        break;
                    }
                }

                // AppendAllText creates the file when it is missing, and WriteAllText replaces any
                // existing content. Both throw when the folder does not exist, and that lands in
                // the catch below.
                if (isAppend)
                {
                    File.AppendAllText(saveToFile, value, enc);
                }
                else
                {
                    File.WriteAllText(saveToFile, value, enc);
                }
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception ex)
            {
                // HandleError gets an empty message here, so only the exception describes the
                // failure.
                Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, "", ex);
            }
        }

                /// <summary>
                /// Stores a new random GUID in the save_to variable in its default hyphenated
                /// 36-character form. When the variable name is empty, nothing happens. Unlike the
                /// other actions, it does not check activity.IsTest.
                /// </summary>
                [Export("MethodExport")]
                [WorkflowExtensionExport(
                Id = "{006AB8D9-97D5-441A-871A-F088CD78B332}",
                Category = "General",
                Subject = "Variable",
                Check = "Create GUID",
                Parameters = "save_to",
                LicKey = "General"
                )]
                public void CreateGUID(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
                {
                  int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
        
                  Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
        
                  string SaveTo = Extension.GetParamResolved("save_to", parameters, modParams).Trim();
                  
                  if (!string.IsNullOrEmpty(SaveTo))
                    Extension.SetVariable(SaveTo, System.Guid.NewGuid().ToString());
                }

                /// <summary>
                /// Creates a symbolic link at path that points to target, optionally creating the
                /// link's parent folder first. It then confirms the link by resolving it and
                /// comparing the result with target, ignoring case. The success variable gets a
                /// boolean rather than the "true"/"false" strings used elsewhere. activity.IsTest
                /// is not checked, so a test run also creates the link.
                /// </summary>
                [Export("MethodExport")]
                [WorkflowExtensionExport(
                Id = "{25570407-0056-4149-8351-BD9CF3F7F1A5}",
                Category = "General",
                Subject = "Symbolic Links",
                Check = "Create Symbolic Link",
                Parameters = "target,path,replace_existing,save_success_to,report_error,save_error_to,create_folder_structure",
                LicKey = "General"
                )]
                public void CreateSymbolicLink(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
                {
                    int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
        
                    Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
        
                    string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();
                    string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();
                    bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams, false, "false"));
                    string path = Extension.GetParamResolved(P_PATH, parameters, modParams).Trim();
                    string target = Extension.GetParamResolved("target", parameters, modParams).Trim();
                    bool replaceExisting = Misc.BoolFromString(Extension.GetParamResolved("replace_existing", parameters, modParams, false, "false"));
                    bool createFolderStructure = Misc.BoolFromString(Extension.GetParamResolved("create_folder_structure", parameters, modParams, false, "false"));
        
                    try
                    {
        
                        string folderpath = "";
                        // The parent folder is everything before the last backslash: C:\links\app
                        // gives C:\links. A path with no backslash makes LastIndexOf return -1,
                        // Substring then throws, and the outer catch reports it.
                        folderpath = path.Substring(0, path.LastIndexOf("\\"));
                        
                        // A missing parent is created only when create_folder_structure is set,
                        // and Directory.CreateDirectory also creates any missing folders above it.
                        if (!Directory.Exists(folderpath) && createFolderStructure) 
                        {
                            Directory.CreateDirectory(folderpath);
                            
                        }
                        
                        
                        SymbolicLink.CreateSymbolicLink(target,path,replaceExisting);

                        // Any exception while resolving the link counts as failure instead of
                        // reaching the outer catch, so a link that was made but cannot be read
                        // back is reported as not created.
                        bool success = false;
                        try
                        {
                            success = SymbolicLink.GetRealPath(path).Equals(target, StringComparison.CurrentCultureIgnoreCase);
                        }
                        catch { }
                        if (!string.IsNullOrEmpty(saveSuccessTo))
                            Extension.SetVariable(saveSuccessTo, success);
                        // A mismatch between the resolved path and target gets the permission
                        // hint, written into the error variable and, when report_error is set,
                        // raised as an Error finding.
                        if (!success)
                        {
                            if (!string.IsNullOrEmpty(saveErrorTo))
                                Extension.SetVariable(saveErrorTo, I18N.L10NEx("i18n_txt_rpt_general_could_not_create_symlink", "Symbolic link could not be created.Check user permission in SecPol."));
                            if (reportError)
                                Extension.Finding(activity, actionIndex, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_could_not_create_symlink", "Symbolic link could not be created. Check user permission in SecPol."));
                        }
                    }
                    catch (Exception ex) 
                    {
                        // Exceptions from folder creation or from CreateSymbolicLink itself go to
                        // HandleError with the same permission hint.
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_could_not_create_symlink", "Symbolic link could not be created.Check user permission in SecPol."), ex);
                        
                    }

                   
                }

                /// <summary>
                /// Resolves path through SymbolicLink.GetRealPath and can store the result. Success
                /// is true only when the result is non-empty and differs from the input path
                /// ignoring case, so a result equal to the input gives false.
                /// </summary>
                [Export("MethodExport")]
                [WorkflowExtensionExport(
                Id = "{318CA067-4372-4B02-96CE-D896AB0B495A}",
                Category = "General",
                Subject = "Symbolic Links",
                Check = "Check Symbolic Link",
                Parameters = "path,save_target_path_to,save_success_to,report_error,save_error_to",
                LicKey = "General"
                )]
                public void CheckSymbolicLink(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
                {
                    int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
        
                    Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
        
                    string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();
                    string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();
                    bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams, false, "false"));
                    string path = Extension.GetParamResolved(P_PATH, parameters, modParams).Trim();
                    string savetargetpathto = Extension.GetParamResolved("save_target_path_to", parameters, modParams).Trim();

                    
                    try
                    {
                        string target = "";
                        target = SymbolicLink.GetRealPath(path);
                        if (!string.IsNullOrEmpty(saveSuccessTo))
                            Extension.SetVariable(saveSuccessTo, !string.IsNullOrEmpty(target) && !target.Equals(path, StringComparison.InvariantCultureIgnoreCase));
                        // The resolved path is stored even when it equals the input, so the caller
                        // can read it whatever the success value.
                        if (!string.IsNullOrEmpty(savetargetpathto))
                            Extension.SetVariable(savetargetpathto, target);
                    }
                    catch (Exception ex) 
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, "", ex);
                    }

                   
                }

                /// <summary>
                /// Encodes text, or a file's text when text is empty, to Base64 through the named
                /// character encoding, and stores the result in a variable, a file or both. With
                /// encoding "bytes" it encodes the raw bytes of the file at path instead, which
                /// keeps binary content intact. For example, "Hi" in the default utf-8 is bytes 48
                /// 69, which gives "SGk=".
                /// </summary>
                [Export("MethodExport")]
                [WorkflowExtensionExport(
                Id = "{2D6F2866-7D1F-42E2-A7D3-D37EF7D17184}",
                Category = "General",
                Subject = "Variable",
                Check = "Encode to Base64",
                Parameters = "text,path,encoding,save_to_file,save_to_variable,save_success_to,report_error,save_error_to",
                LicKey = "General"
                )]
                public void EncodeToBase64(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
                {
                    int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
        
                    Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
        
                    string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();
                    string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();
                    bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams, false, "false"));
        
                    // Text is trimmed, so surrounding whitespace is never encoded, and text made
                    // only of whitespace counts as empty and falls through to path.
                    string text = Extension.GetParamResolved(P_TEXT, parameters, modParams).Trim();
                    string path = Extension.GetParamResolved(P_PATH, parameters, modParams).Trim();
                    string encoding = Extension.GetParamResolved(P_ENCODING, parameters, modParams).Trim();
                    string saveToFile = Extension.GetParamResolved(P_SAVE_TO_FILE, parameters, modParams).Trim();
                    string saveToVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, parameters, modParams).Trim();

                    // Both checks run before the success and error variables are reset, so a
                    // rejected call leaves those variables as they were, apart from anything
                    // HandleError writes.
                    if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(path)) 
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_no_text_or_path", "No text or path provided."), null);
                        return;
                    }

                    if (string.IsNullOrEmpty(saveToFile) && string.IsNullOrEmpty(saveToVariable)) 
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_missing_file_or_variable", "Missing a file or a variable to save the result to."), null);
                        return;
                    }

                    // The reset happens only after validation passes, so success reads "false" and
                    // the error text stays empty until the action finishes or fails.
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                        Extension.SetVariable(saveSuccessTo, "false");
                     if (!string.IsNullOrEmpty(saveErrorTo))
                            Extension.SetVariable(saveErrorTo, "");

                    string data;
                    // Text wins when both are given, and path is read only when text is empty.
                    // File.ReadAllText detects a byte order mark and otherwise reads UTF-8, so the
                    // encoding parameter does not affect how the input file is read.
                    if (!string.IsNullOrEmpty(text))
                    {
                        data = text;
                    }
                    else
                    {
                        try
                        {
                            data = File.ReadAllText(path);
                        }
                        catch (Exception ex)
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_failed_to_read_input_file", "Failed to read the input file."), ex);
                            return;
                        }               
                    }

                    // An empty encoding becomes "utf-8", the WebName of UTF-8.
                    if (string.IsNullOrEmpty(encoding))
                    {
                        encoding = Encoding.UTF8.WebName;
                    }
                    
                    // The "bytes" comparison is case-sensitive, so a value such as "Bytes" goes on
                    // to Encoding.GetEncoding below and fails there as an unknown name.
                    if(encoding == "bytes") 
                    {
                        
                        // Raw mode reads path even when text is also set, because only file
                        // content can be taken as bytes, and the text read earlier is ignored.
                        if (string.IsNullOrEmpty(path))
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_provide_path_to_file", "Only file contents can be encoded, please provide a path to a file."), null);
                            return;
                        }

                        string encodedText;

                        try
                        {
                            // Base64 maps each 3 input bytes to 4 characters, so a 10-byte file
                            // gives 16 characters including padding.
                            byte[] bytes = File.ReadAllBytes(path);
                            encodedText = System.Convert.ToBase64String(bytes);
                        }
                        catch (Exception ex)
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_encode_input", "Unable to encode the input."), ex);
                            return;
                        }
                        
                          
                        // The variable is set before the file is written, so a failed file write
                        // leaves the encoded value in the variable while success stays "false".
                        if (!string.IsNullOrEmpty(saveToVariable))
                        {
                            Extension.SetVariable(saveToVariable, encodedText);
                        }
                        if (!string.IsNullOrEmpty(saveToFile))
                        {
                            try
                            {
                                // Base64 output is plain ASCII, so the default UTF-8 encoding of
                                // WriteAllText writes it byte for byte.
                                File.WriteAllText(saveToFile, encodedText);
                            }
                            catch (Exception ex)
                            {
                                Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file", "Unable to save the result to a file."), ex);
                                return;
                            } 
                        }
                        if (!string.IsNullOrEmpty(saveSuccessTo))
                            Extension.SetVariable(saveSuccessTo, "true");
                        return;
                    }

                    string encodedData;
                    try
                    {
                        
                        // GetEncoding throws for unknown names, which the catch reports as an
                        // encoding failure. The chosen encoding changes the output: "Hi" as utf-16
                        // is 48 00 69 00, which gives "SABpAA==".
                        System.Text.Encoding encoder = System.Text.Encoding.GetEncoding(encoding);
                        encodedData = System.Convert.ToBase64String(encoder.GetBytes(data));
                    }
                    catch (Exception ex)
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_encode_input", "Unable to encode the input."), ex);
                        return;
                    }
                    
                    // Same order as the raw branch: the variable is set first, then the file is
                    // written, and success is set last.
                    if (!string.IsNullOrEmpty(saveToVariable))
                    {
                        Extension.SetVariable(saveToVariable, encodedData);
                    }
                    if (!string.IsNullOrEmpty(saveToFile))
                    {
                        try
                        {
                            File.WriteAllText(saveToFile, encodedData);
                        }
                        catch (Exception ex)
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file", "Unable to save the result to a file."), ex);
                            return;
                        } 
                    }
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                        Extension.SetVariable(saveSuccessTo, "true");
                }

                /// <summary>
                /// Decodes Base64 from text or from a file's text and turns the bytes back into a
                /// string with the named encoding, saving it to a variable, a file or both. With
                /// encoding "bytes" the decoded bytes go unchanged into a file, so that mode needs
                /// save_to_file and ignores save_to_variable. For example, "SGk=" with utf-8 gives
                /// "Hi", while utf-16 would pair bytes 48 69 into one different character.
                /// </summary>
                [Export("MethodExport")]
                [WorkflowExtensionExport(
                Id = "{77C82FDB-AD53-4611-AF45-19CE408C7E0C}",
                Category = "General",
                Subject = "Variable",
                Check = "Decode from Base64",
                Parameters = "text,path,encoding,save_to_file,save_to_variable,save_success_to,report_error,save_error_to",
                LicKey = "General"
                )]
                public void DecodeFromBase64(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
                {
                    int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
        
                    Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
        
                    string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();
                    string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();
                    bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams, false, "false"));
        
                    // Trimming drops surrounding whitespace, and Convert.FromBase64String also
                    // skips whitespace inside the string, so line-wrapped Base64 read from a file
                    // still decodes.
                    string text = Extension.GetParamResolved(P_TEXT, parameters, modParams).Trim();
                    string path = Extension.GetParamResolved(P_PATH, parameters, modParams).Trim();
                    string encoding = Extension.GetParamResolved(P_ENCODING, parameters, modParams).Trim();
                    string saveToFile = Extension.GetParamResolved(P_SAVE_TO_FILE, parameters, modParams).Trim();
                    string saveToVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, parameters, modParams).Trim();

                    if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(path)) 
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_no_text_or_path", "No text or path provided."), null);
                        return;
                    }

                    if (string.IsNullOrEmpty(saveToFile) && string.IsNullOrEmpty(saveToVariable)) 
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_missing_file_or_variable", "Missing a file or a variable to save the result to."), null);
                        return;
                    }

                    // As in EncodeToBase64, the variables are reset only after both checks pass.
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                        Extension.SetVariable(saveSuccessTo, "false");
                     if (!string.IsNullOrEmpty(saveErrorTo))
                            Extension.SetVariable(saveErrorTo, "");

                    string data;
                    if (!string.IsNullOrEmpty(text))
                    {
                        data = text;
                    }
                    else
                    {
                        try
                        {
                            data = File.ReadAllText(path);
                        }
                        catch (Exception ex)
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_failed_to_read_input_file", "Failed to read the input file."), ex);
                            return;
                        }
                        
                    }

                    if (string.IsNullOrEmpty(encoding))
                    {
                        encoding = Encoding.UTF8.WebName;
                    }

                    // Raw mode needs a target file for the decoded bytes. Without one it reports
                    // the problem and falls through to the return at the end of this block.
                    if(encoding == "bytes")
                    {
                        if (string.IsNullOrEmpty(saveToFile))
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_decoding_only_to_file", "The result of decoding can only be saved to a file."), null);
                        }
                        else
                        {
                            byte[] decodedBytes;
                            try
                            {
                                // FromBase64String throws FormatException for characters outside
                                // the Base64 alphabet or a length that is not a multiple of four
                                // once whitespace is removed.
                                decodedBytes = Convert.FromBase64String(data);
                            }
                            catch (Exception ex)
                            {
                                Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_decode_input", "Unable to decode the input."), ex);
                                return;
                            } 

                            try
                            {
                                // WriteAllBytes creates the file or overwrites an existing one.
                                File.WriteAllBytes(saveToFile, decodedBytes);
                            }
                            catch (Exception ex)
                            {
                                Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file", "Unable to save the result to a file."), ex);
                                return;
                            } 
                            if (!string.IsNullOrEmpty(saveSuccessTo))
                                Extension.SetVariable(saveSuccessTo, "true");
                        }
                        return;
                    }

                    string decodedData;
                    try
                    {
                        System.Text.Encoding decoder = System.Text.Encoding.GetEncoding(encoding);
                        // Encodings from GetEncoding substitute replacement characters for invalid
                        // byte sequences by default, so only bad Base64 or an unknown encoding
                        // name normally reaches this catch.
                        decodedData = decoder.GetString(Convert.FromBase64String(data));
                    }
                    catch (Exception ex)
                    {
                        Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_decode_input", "Unable to decode the input."), ex);
                        return;
                    }

                    if (!string.IsNullOrEmpty(saveToVariable))
                    {
                        Extension.SetVariable(saveToVariable, decodedData);
                    }

                    if (!string.IsNullOrEmpty(saveToFile))
                    {
                        try
                        {
                            // The decoded string is saved with WriteAllText's default UTF-8, not
                            // with the chosen encoding, so a utf-16 decode ends up in the file as
                            // UTF-8 text.
                            File.WriteAllText(saveToFile, decodedData);
                        }
                        catch (Exception ex)
                        {
                            Extension.HandleError(activity, actionIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file", "Unable to save the result to a file."), ex);
                            return;
                        } 
                    }
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                        Extension.SetVariable(saveSuccessTo, "true");
                }

                 /// <summary>
                 /// Sums the byte lengths of all files under path, including subfolders, mapping
                 /// each name through FileExists first so a name that exists only in \\?\ form can
                 /// still be opened. Nothing is caught, so an unreadable folder throws to the
                 /// caller. For example, files of 100 and 2048 bytes give 2148.
                 /// </summary>
                 private long GetDirectorySize(string path)
                {
                    string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                    long size = 0;
                    foreach (string name in files)
                    {
                        string w_name = FileExists(name);
                        FileInfo info = new FileInfo(w_name);
                        size += info.Length;
                    }
                    return size;
                }

                /// <summary>
                /// Copies every file of source into target, overwriting same-named files, then
                /// recurses into each subfolder. CreateSubdirectory returns the folder when it
                /// already exists, so copying onto an existing tree merges into it.
                /// </summary>
                private void CopyAll(DirectoryInfo source, DirectoryInfo target)
                {
                    if (!Directory.Exists(target.FullName))
                    {
                        Directory.CreateDirectory(target.FullName);
                    }

                    foreach (FileInfo fi in source.GetFiles())
                    {
                            fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                    }

                    foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                    {
                        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                        CopyAll(diSourceSubDir, nextTargetSubDir);
                    }
                }

                /// <summary>
                /// Returns the first form of path that exists as a file: the path itself, the path
                /// with the \\?\ prefix, or, for a UNC path, the \\?\UNC\ form. For example,
                /// \\host\share\a.txt becomes \\?\UNC\host\share\a.txt. It returns an empty string
                /// when no form exists or when a check throws.
                /// </summary>
                private string FileExists(string path)
                {
                    try
                    {
                        if (File.Exists(path)) return path;
                        // The plain prefix suits drive paths such as C:\dir\file. A UNC path needs
                        // the separate \\?\UNC\ form checked next, because \\?\ alone does not
                        // form a valid UNC long path.
                        if (File.Exists(@"\\?\" + path)) return @"\\?\" + path;
                        if (path.StartsWith(@"\\") && File.Exists(@"\\?\UNC\" + path.Substring(2))) return @"\\?\UNC\" + path.Substring(2);
                    }
                    catch { return ""; }
                    return "";
                }

                /// <summary>
                /// Directory counterpart of FileExists, but with different fallbacks. An existing
                /// or already prefixed path is returned as given; otherwise the UNC or plain \\?\
                /// form that exists is returned, and the original path comes back when nothing
                /// matches. An empty string is returned only when a check throws.
                /// </summary>
                private string LongPath(string path)
                {
                    try
                    {
                        if (Directory.Exists(path)) return path;
                        if (path.StartsWith(@"\\?")) return path;
                        if (path.StartsWith(@"\\") && Directory.Exists(@"\\?\UNC\" + path.Substring(2))) return @"\\?\UNC\" + path.Substring(2);
                        if (Directory.Exists(@"\\?\" + path)) return @"\\?\" + path;
                    }
                    catch { return ""; }
                    return path;
                }

        #endregion

        #region Utils

        /// <summary>
        /// Static logger shared by the class; CheckFileSize uses it for invalid modes, unreadable
        /// paths and errors during the check.
        /// </summary>
        private static ILog Logger => LoggerLazy.Value;

        #endregion

        #region Method definitions

        /// <summary>
        /// Prepares the instance before actions run. It empties or creates the size limit table so
        /// CheckFileSize rebuilds its limits, and it replaces Extension with one built from
        /// _profileData and _runtimeData, which every action uses to read parameters and set
        /// variables.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = "General", Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            if (_maxFileSize == null)
            {
                _maxFileSize = new Dictionary<string, int>();
            }
            else
            {
                _maxFileSize.Clear();
            }

            Extension = new Globals.Extension(_profileData, _runtimeData);
        }

        /// <summary>
        /// Checks one file, a folder, or a folder tree against size limits given in KB by
        /// file_sizes, and raises a finding for each file over its limit. single_file searches the
        /// parent folder and keeps only the entry equal to path. files_recursively searches all
        /// subfolders, and any other mode searches only the top folder.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
          Id = "{834933BC-186F-4FD2-9392-D3197EB13EB1}",
          Category = "General",
          Subject = "Files and folders",
          Check = "Check file size",
          Parameters = "path,file_sizes,filter,check_mode",
          LicKey = "General"
        )]
        public void CheckFileSize(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);

            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;

            Regex rexFileSizes = new Regex(@"(^.+=\d+)(^,.+=\d+)*,\d+$");

            string path = Extension.GetParamResolved(P_PATH, parameters, modParams, false);
            string mode = Extension.GetParamResolved(P_CHECK_MODE, parameters, modParams, false);
            string filter = Extension.GetParamResolved(P_FILTER, parameters, modParams, true);
            string fileSizes = Extension.GetParamResolved("file_sizes", parameters, modParams, true);

            if (activity.IsTest)
                return;

            // An empty filter becomes the regular expression ".*", which matches any name, before
            // it is handed to IO.EnumerateFiles.
            if (filter.Length == 0) filter = ".*";

            FileCheckMode findingMode = FileCheckMode.notset;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. A mode that
            // does not parse is only logged; no finding is raised.
            if (!Enum.TryParse(mode, out findingMode))
            {
                Logger.Error(handler => handler("CheckFileSize invoked with invalid mode: {0}", mode));
                findingMode = FileCheckMode.notset;

                return;
            }

            DirectoryInfo dir;
            try
            {
                // Path.GetDirectoryName throws on an invalid path and returns null for a root,
                // which makes DirectoryInfo throw. Both cases reach the catch and give a
                // cannot-find finding.
                if (findingMode == FileCheckMode.single_file)
                    dir = new DirectoryInfo(Path.GetDirectoryName(path));
                else
                    dir = new DirectoryInfo(path);
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Error in CheckFileSize: {0}", path), ex);
                Extension.Finding(activity, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file_or_folder"), true, path);
                return;
            }

            if (!dir.Exists)
            {
                Extension.Finding(activity, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, path);
                return;
            }

            // The table is built once per activity: the activity GUID is added as a key with value
            // -1, so later calls from the same activity skip parsing. An activity with a different
            // GUID replaces the whole table.
            if (_maxFileSize == null || !_maxFileSize.ContainsKey(activity.GUID))
            {
                _maxFileSize = new Dictionary<string, int>();

                // Each comma-separated entry is either name=KB or a bare number, which becomes the
                // "*.*" default. For example, "txt=100,.log=50,500" gives txt 100, .log 50 and *.*
                // 500. Keys are lowercased. A non-numeric size or a repeated key throws, and since
                // this block sits outside the try, the exception leaves the method.
                string[] filesizes = fileSizes.Split(',');
                string[] fs;

                for (int i = 0; i <= filesizes.GetUpperBound(0); i++)
                {
                    if (filesizes[i].Contains("="))
                    {
                        // Only the first two parts are used, so "a=1=2" sets a to 1.
                        fs = filesizes[i].Split(new string[] { "=" }, StringSplitOptions.None);
                    }
                    else
                    {
                        fs = new string[2] { "*.*", filesizes[i] };
                    }
                    _maxFileSize.Add(fs[0].ToLower(), Convert.ToInt32(fs[1]));
                }
                _maxFileSize.Add(activity.GUID, -1);
            }

            try
            {
                // When r_app_path is empty, "?" is used, so String.Replace below never gets an
                // empty search string, which it would reject.
                var w_app_path = Extension.GetVariable("r_app_path", "?");
                if (string.IsNullOrEmpty(w_app_path)) w_app_path = "?";

                Regex rexFilter = new Regex(filter);
                foreach (var file in IO.EnumerateFiles(dir.FullName, "*", findingMode == FileCheckMode.files_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, filter))
                {
                    if (findingMode == FileCheckMode.single_file && !file.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // The limit is chosen in this order: int.MaxValue KB when nothing matches,
                    // then *.*, then the extension with its dot, then without it. For example,
                    // report.LOG has extension .log: with keys .log=50 and *.*=500 the limit is
                    // 50, and with only log=20 it is 20. A file with no extension uses *.*.
                    long l_MaxFileSize = 0x7fffffff;

                    string extension = Path.GetExtension(file).ToLower();
                    if (_maxFileSize.ContainsKey("*.*"))
                        l_MaxFileSize = _maxFileSize["*.*"];
                    if (_maxFileSize.ContainsKey(extension))
                    {
                        l_MaxFileSize = _maxFileSize[extension];
                    }
                    else if (extension.StartsWith("."))
                    {
                        extension = extension.Substring(1);
                        if (_maxFileSize.ContainsKey(extension))
                            l_MaxFileSize = _maxFileSize[extension];
                    }

                    // Limits are in KB, so 100 becomes 102400 bytes. The product is computed in
                    // long, so the int.MaxValue default times 1024 does not overflow.
                    long maxFileSizeBytes = (long)l_MaxFileSize * 1024;

                    // The size is read through FileExists, so a name that exists only in \\?\ form
                    // can still be measured.
                    string fileName = FileExists(file);

                    FileInfo info = new FileInfo(fileName);
                    // Only sizes strictly above the limit are reported. The finding shows the path
                    // without the app path and the size in KB with two decimals: 150000 bytes
                    // shows as 146.48 KB, and 512 bytes as .50 KB, because the format has no
                    // leading zero.
                    if (info.Length > maxFileSizeBytes)
                    {
                        Extension.Finding(activity, actionIndex, I18N.AddWrapper("i18n_txt_rpt_general_max_file_size_exceeded"), false, file.Replace(w_app_path, "") + ": " + ((float)info.Length / 1024d).ToString(".00") + " KB");
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure while enumerating or measuring ends the whole check with a single
                // error finding carrying the exception message, and files after the failing one
                // are not checked.
                Logger.Error(activity.GUID, ex);
                Extension.Finding(activity, actionIndex, I18N.AddWrapper("i18n_txt_rpt_general_error"), true, ex.Message);
            }

        }


        #endregion
    }
}
