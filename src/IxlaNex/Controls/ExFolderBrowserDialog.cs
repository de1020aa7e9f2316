using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using MusicManager;

namespace IxlaNex.Controls
{
    /// <summary>
    /// The folder browser of the program: it opens on SelectedPath, or on the nearest folder above it
    /// that exists, and lets the user make new folders.
    /// </summary>
    public class ExFolderBrowserDialog : Component
    {
        #region Fields

        private string Path = string.Empty;

        #endregion

        #region Properties

        public string SelectedPath
        {
            get { return this.Path; }
            set { this.Path = value ?? string.Empty; }
        }

        #endregion

        #region Methods

        public void Reset()
        {
            this.Path = string.Empty;
        }

        public DialogResult ShowDialog()
        {
            return this.ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            try
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = true;
                    dialog.SelectedPath = GetExistingFolder(this.Path);

                    DialogResult result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                    if (result == DialogResult.OK)
                    {
                        this.Path = dialog.SelectedPath;
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f1734b8f-4301-4bd7-8b42-a8d4db77beea", ex);
            }

            return DialogResult.Cancel;
        }

        /// <summary>
        /// The path itself when the folder exists, else the nearest existing folder above it.
        /// </summary>
        private static string GetExistingFolder(string path)
        {
            try
            {
                while (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    path = System.IO.Path.GetDirectoryName(path);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("2b47df4d-b34c-4765-a363-e4f3695ee38e", ex);
                return string.Empty;
            }

            return path ?? string.Empty;
        }

        #endregion
    }
}
