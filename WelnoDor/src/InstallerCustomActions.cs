/*
 * Installer custom actions that manage one shortcut in a folder under the user's Documents
 * directory. On commit, a .lnk file named after the assembly title is copied from the assembly's
 * own directory into that folder. On uninstall, a file with the same name is deleted from that
 * folder. Both actions report problems with a message box instead of failing the installation, and
 * rollback adds nothing to the base behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Windows;

namespace WelnoDor
{
    /// <summary>
    /// Installer class to autostart SyvaNor Sound Module
    /// due to different folders for Program_Menu_Folder at different OS
    /// https://stackoverflow.com/questions/234231/creating-application-shortcut-in-a-directory
    /// https://dirask.com/posts/1J9qzp
    /// </summary>
    [RunInstaller(true)]
    public class InstallerCustomActions : Installer
    {
        /// <summary>
        /// Returns the text of the first AssemblyTitle attribute. When there is no attribute or its
        /// title is empty, it falls back to the assembly file name without extension. Commit and
        /// uninstall both build the shortcut name from this value, so they target the same file.
        /// </summary>
        public string AssemblyTitle {
        get {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If at least one was found, return it
                if (attributes.Length > 0) {                    
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "") {
                        return titleAttribute.Title;
                    }
                }
                // Otherwise, fall back to the application name
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Evaluated once per process from the Personal (My Documents) special folder.
        /// </summary>
        static readonly string ssaFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\SyvaNor for Aviators";

        public override void Commit(IDictionary savedState) {
            // Copy shorcut to "SyvaNor for Aviators" folder at Documents
            base.Commit(savedState);
            string shortcutPath = Path.Combine(ssaFolder, AssemblyTitle + ".lnk");
            try {
                // Overwrites an existing shortcut. The target folder is not created here, so a
                // missing folder or a missing source .lnk ends in the catch below.
                File.Copy(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + AssemblyTitle + ".lnk", shortcutPath, true);
            }
            catch (Exception) {
                MessageBox.Show("The autostart feature couldn't be added to SyvaNor for Aviators during the installation. \n\n Please try to start the SyvaNor Sound Module manually for the first time", AssemblyTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public override void Uninstall(IDictionary savedState) {
            base.Uninstall(savedState);
            deleteShortcut(ssaFolder, AssemblyTitle);
        }

        public override void Rollback(IDictionary savedState) {
            base.Rollback(savedState);
        }
        
        private void deleteShortcut(string folder, string name) {
            string shortcutPath = Path.Combine(folder, name + ".lnk");
            var pathInfo = new FileInfo(shortcutPath);
            // A shortcut that is not there is skipped without a message; only a failed delete is
            // reported.
            if (pathInfo.Exists) {
                try {                    
                    pathInfo.Delete();                    
                }
                catch (Exception ex) {
                    MessageBox.Show("The shortcut \"" + shortcutPath + "\" could not be deleted.\n\n" + ex.Message, AssemblyTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
