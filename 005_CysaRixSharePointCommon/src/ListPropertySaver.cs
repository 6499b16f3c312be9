using System;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Saves custom list properties.
    /// </summary>
    public static class ListPropertySaver
    {
        /// <summary>
        /// A generic method for all special list objects to load their
        /// settings that were saved either in the list/folder properties
        /// </summary>
        /// <typeparam name="T">A strong-typed return value of the loaded settings.</typeparam>
        /// <param name="list">List/library instance.</param>
        /// <param name="typeListSettings">An XmlSerializer compatible type</param>
        /// <param name="key">Property key. "vti_" will be automatically added.</param>
        /// <param name="loadFromFile">if <em>true</em>, loads settings from the xml file.</param>
        /// <returns>A loaded settings.</returns>
        public static T LoadSettings<T>(SPList list, Type typeListSettings, string key, bool loadFromFile)
        {
            T result = default(T);
            string settings = "";
            // Reads run elevated, so settings load even when the current user cannot read the file
            // or properties.
            SecurityUtility.RunWithElevatedPrivileges(list, listWithPrevil =>
            {
                if (loadFromFile)
                {
                    SPWeb parentWeb = listWithPrevil.ParentWeb;
                    var fileUrl = GetFileSettingsUrl(listWithPrevil, key + ".xml");
                    try
                    {
                        settings = parentWeb.GetFileAsString(fileUrl);
                    }
                    catch {}
                }
                else
                {
                    // The property key is prefixed with "vti_", matching the key SaveSettings
                    // writes.
                    settings = listWithPrevil.RootFolder.Properties["vti_" + key] as string;
                }
            });

            if (!string.IsNullOrEmpty(settings))
            {
                var listDataManager = XMLSerializer.Deserialize(settings, typeListSettings);
                // A deserialized object of another type is ignored and default(T) is returned.
                if (listDataManager != null && listDataManager is T)
                {
                    result = (T)listDataManager;
                }
            }
            return result;
        }

        /// <summary>
        /// A generic method for all special list objects to save their
        /// settings either in the list/folder properties or in the xml file.
        /// </summary>
        /// <param name="listSettings">An object instance to serialize.</param>
        /// <param name="typeListSettings">An XmlSerializer compatible type</param>
        /// <param name="list">List/library instance.</param>
        /// <param name="key">Property key. "vti_" will be automatically added.</param>
        /// <param name="saveInFile">if <em>true</em>, saves settings an xml file.</param>
        public static void SaveSettings(object listSettings, Type typeListSettings, SPList list, string key, bool saveInFile)
        {
            if (saveInFile)
            {
                var listWeb = list.ParentWeb;
                // Unsafe updates are enabled on the list's web so the file can be written during a
                // GET request.
                listWeb.AllowUnsafeUpdates = true;
                var fileUrl = GetFileSettingsUrl(list, key + ".xml");
                byte[] buffer = XMLSerializer.SerializeToBytes(listSettings, typeListSettings);
                SPFile file = listWeb.GetFile(fileUrl);
                if (file.Exists)
                {
                    file.SaveBinary(buffer);
                    file.Update();
                }
                else
                {
                    listWeb.Files.Add(fileUrl, buffer, true);
                }
            }
            else
            {
                string settingsData = XMLSerializer.Serialize(listSettings, typeListSettings);
                list.RootFolder.Properties["vti_" + key] = settingsData;
                list.RootFolder.Update();
            }
        }

        private static string GetFileSettingsUrl(SPList list, string fileName)
        {
            // ReSharper disable UnusedVariable
            var parentWeb = list.ParentWeb;
            // ReSharper restore UnusedVariable
            var absUrl = list.RootFolder.ServerRelativeUrl;
            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                // Document libraries keep the file under their "Forms" folder.
                fileName = "Forms/" + fileName;
            }
            var result = Utility.Url.CombineUrl(absUrl, fileName);
            return result;
        }
    }
}
