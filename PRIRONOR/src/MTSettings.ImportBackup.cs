/*
 * Reads a zip backup and returns the full entry names, folder included, of the files that sit
 * directly in the user-settings section folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C1.C1Zip;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        #region Import Backup

        private static List<string> ImportLastBackupFileList(string ImportFile)
        {
            // A blank path yields null, unlike the empty list returned when the archive has no
            // such section.
            if (string.IsNullOrWhiteSpace(ImportFile)) { return null; }
            var D = new List<string>();
            try
            {
                using (var importFile = new C1ZipFile(ImportFile))
                {
                    // Entries are grouped by their directory part, so only files directly in that
                    // folder match; files in its subfolders get a different key.
                    var count = (from e in importFile.Entries
                                 group e by Path.GetDirectoryName(e.FileName) into g
                                 select new { Section = g.Key, Entries = g.ToList() }).FirstOrDefault(X => X.Section == EXPORT_SEC_UserSettings);
                    if (count != null)
                    {
                        foreach (var entry in count.Entries)
                        {
                            D.Add(entry.FileName);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is recorded for the user, and whatever names were gathered so far are
                // still returned.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, Ex);
            }
            return D;
        }

        #endregion Import Backup
    }
}
