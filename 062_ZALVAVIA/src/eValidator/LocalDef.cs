using System.Text.RegularExpressions;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// 自訂的共用定義
    /// </summary>
    /// <remarks>
    /// 非正式規範的定義方法，理論上此定義(Definition)檔應該可以自動產生，或是用其他方式取代，但目前還沒有發展出來。
    /// 由於separator設計，使用string且小於256字元的parameter(如XML設定檔、參數表或規則中)，如果有爭議性字元(如逗號、分號、引號等)時，
    /// 應使用URL Encoding進行編碼，另外定義的參數前文字應符合PARAM_????_REGEX，不符合此regex的參數不會在執行前解碼，倘若未解碼者進入程式時建議例外處理。
    /// 此外，定義命名時盡量以反應意義為準則，並採用一致的命名方法
    /// </remarks>
    public static class LocalDef
    {
        /// <summary>
        /// 工作流程中的國際化輸出字串：成功時值為true，失敗時值為false
        /// </summary>
        public const string I18N_TXT_RPT_GENERAL_RESULT_FROM_OTHER_RULE = "i18n_txt_rpt_general_result_from_other_rule";

        /// <summary>
        /// 參數：要求主體 (Request Body) 載入路徑
        /// </summary>
        public const string PARAM_LOAD_REQUEST_BODY_FROM = "load_request_body_from";
        /// <summary>
        /// 參數：回應主體 (Response Body) 儲存路徑
        /// </summary>
        public const string PARAM_SAVE_RESPONSE_TO_FILE = "save_response_to_file";
        /// <summary>
        /// 參數：回應通訊 (Response communication) 代碼，儲存欄位名稱
        /// </summary>
        public const string PARAM_SAVE_RESPONSE_CODE_TO = "save_response_code_to";
        /// <summary>
        /// 參數：回應通訊 (Response communication) 標頭資料，儲存欄位名稱
        /// </summary>
        public const string PARAM_SAVE_RESPONSE_HEADERS_TO = "save_response_headers_to";
        /// <summary>
        /// 參數：回應通訊 (Response communication) 是否成功， true或是false儲存欄位名稱
        /// </summary>
        public const string PARAM_SAVE_COMMUNICATION_SUCCESS_TO = "save_communication_success_to";
        /// <summary>
        /// 參數：要啟用為同名 data 的所有型態
        /// </summary>
        public const string PARAM_DATA = "data";

        /// <summary>
        /// Matches a whole parameter name that is "form_data_" followed by one or more ASCII
        /// digits, such as "form_data_1" or "form_data_12". The anchors reject names with a prefix
        /// or suffix, so "x_form_data_1" and "form_data_1a" do not match, and "form_data_" with no
        /// digits does not match either. The digits are not range-checked, so "form_data_0" and
        /// leading zeros like "form_data_007" still match. The instance is static readonly, so
        /// every caller shares one compiled pattern instead of building a new one per check.
        /// </summary>
        public static readonly Regex PARAM_FORM_DATA_ROOT_REGEX = new Regex("^form_data_[0-9]+$");
        /// <summary>
        /// 參數：要求主體 (Request Body) 以 multipart/form-data 格式的載入路徑
        /// </summary>
        public const string PARAM_FORM_DATA_1 = "form_data_1";

        /// <summary>
        /// 執行 Web Service 錯誤無效授權等級
        /// </summary>
        public const string I18N_TXT_RPT_ERROR_INVALID_AUTHENTICATIONLEVEL = "i18n_txt_rpt_error_invalid_authenticationlevel";
        /// <summary>
        /// 執行 Web Service 錯誤無效指定格式的自動解壓縮（"無"、"GZip" 和 "Deflate" 等選項）
        /// </summary>
        public const string I18N_TXT_RPT_ERROR_INVALID_AUTOMATICDECOMPRESSION = "i18n_txt_rpt_error_invalid_automaticdecompression";
        /// <summary>
        /// 執行 form-data 要求時無效的格式
        /// </summary>
        public const string I18N_TXT_RPT_ERROR_INVALID_FORM_DATA = "i18n_txt_rpt_error_invalid_form_data";
    }
}
