/*
 * Wraps the WPF open and save file dialogs and the Windows Forms folder browser. Each one is shown
 * modally and returns the chosen path, or null when the user cancels. The filter constants use the
 * dialog format of a description, then '|', then semicolon-separated patterns. Two constants
 * joined with '|' offer both choices in one dialog.
 */
namespace CamGuide.Core.Utils
{
    using System.Windows.Forms;

    public static class FileDialog
    {
        public const string ImageFilter = "Image file (*.bmp; *.jpg; *.jpeg; *.png;)|*.bmp; *.jpg; *.jpeg; *.png;";

        public const string RawFilter = "Raw file (*.raw)|*.raw";

        public const string BmpFilter = "Bitmap file (*.bmp)|*.bmp";

        public const string JpegFilter = "Jpeg file (*.jpeg)|*.jpeg";

        public const string PngFilter = "Png file (*.png)|*.png";

        public const string JsonFilter = "Json file (*.json)|*.json";

        public const string XmlFilter = "Xml file (*.xml)|*.xml";

        public static string OpenFileDialog(string filter)
        {
            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter,
            };

            var result = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true means a file was picked, so both
            // false and null lead to a null result.
            if (result == true)
            {
                return fileDialog.FileName;
            }

            return null;
        }

        // 文件の保存
        public static string SaveFileDialog(string filter)
        {
            // OverwritePrompt makes the dialog ask the user before it returns the path of an
            // existing file.
            var fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = filter,
                OverwritePrompt = true,
            };

            var result = fileDialog.ShowDialog();
            if (result == true)
            {
                return fileDialog.FileName;
            }

            return null;
        }

        // 文件夹
        public static string OpenFolderBrowserDialog()
        {
            var folderDialog = new FolderBrowserDialog();
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                return folderDialog.SelectedPath;
            }

            return null;
        }
    }
}
