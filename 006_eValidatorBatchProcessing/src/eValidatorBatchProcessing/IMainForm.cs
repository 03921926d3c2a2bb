/*
 * Defines the main window that a PMainForm presenter drives, with dialogs inherited from
 * IDialogManager. Its members enable controls, set the wait cursor and font, pick the report
 * folder, keep recent items and close the program. Job rows in the grid are addressed by a string
 * key, which is used to read cell text and tag objects, refresh a row, switch it between run and
 * stop, and reset or delete it. Rows can also be added from a path or from an XML node.
 */
using eValidator.SharedLib.WinForms;
using System.Collections.Generic;
using System.Xml;

namespace eValidatorBatchProcessing
{
    public interface IMainForm : IDialogManager
    {
        void DisableEnableControls(bool buttonsOnly = false);

        void SetCursor(bool isWait = false);

        void ResetResults(bool promptUser);

        void ResetResultsByKey(string key);

        void SelectReportFolder();

        void CloseProgram();

        void SetFont();

        PMainForm GetPresenter();

        void AddToRecentItems(string file, string label);

        void AddRowsByPath(string path);

        Dictionary<string, string> GetRowData(string key);
        Dictionary<string, object> GetRowDataTags(string key);
        void RefreshRow(string key, string setting);
        void SetRunOrStop(string key, bool isRun);
        IEnumerable<string> GetRowKeys();
        void DeleteSelectedRows(bool deleteAll = false);
        void AddRowFromFile(XmlNode nRow);
        void AddRowFromFileWithRescan(XmlNode nRow);
        void AddRowCell(string key, string name, string text);
        List<string> GetCheckedRows();
        void ResetRunningStatus();

        void ResetRowData(string key);
    }
}
