/*
 * Locates the tab-separated settings file in a Settings folder beside the loaded assembly and
 * turns each data row into a LayerOperationItem.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Consulting.C3D.Genio2D
{
    public class SettingsReader
    {
        public static string SETTINGFILE2D = "Genio_Import_App_Settings_2D.txt";
        public string SettingAbsPath {get; set;}

        public List<LayerOperationItem> OperationItems;

        public SettingsReader()
        {
            // The assembly location is read as a URI and unescaped so that encoded characters such
            // as %20 become plain text. Everything up to and including the last '/' is kept as the
            // folder.
            Uri myUri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string fullPath = Uri.UnescapeDataString(myUri.AbsolutePath);
            string myPath = fullPath.Substring(0, fullPath.LastIndexOf('/') + 1);

            SettingAbsPath = myPath + "Settings/" + SETTINGFILE2D;

            // When the file is absent the user is told, and OperationItems stays null, which
            // Genio2D checks before doing anything.
            if (!System.IO.File.Exists(SettingAbsPath))
            {
                System.Windows.Forms.MessageBox.Show("Setting file not found", "File not found", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                return;
            }

            OperationItems = new List<LayerOperationItem>();
            Read();
        }

        private void Read()
        {
            using System.IO.StreamReader file = System.IO.File.OpenText(SettingAbsPath);
            file.ReadLine(); //To skip the first line, which contains headers only.
            string lineRead = file.ReadLine();
            // Reading stops at end of file or at the first blank or whitespace-only line, so rows
            // after a blank line are ignored.
            while (lineRead != null && lineRead.Trim() != "")
            {
                LayerOperationItem item = new LayerOperationItem(lineRead);
                OperationItems.Add(item);
                lineRead = file.ReadLine();
            }
            file.Close();
        }
    }
}
