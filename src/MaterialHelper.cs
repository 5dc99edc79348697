using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Bravevia.Laser.CommonControls;

namespace TechnicLibraryManager
{
    /// <summary>
    /// Keeps the material list in MaterialInfo.xml beside the technic database.
    /// </summary>
    public static class MaterialHelper
    {
        private const string MODULE_NAME = "TechnicLibraryManager.MaterialHelper";

        private const string FILE_NAME = "MaterialInfo.xml";

        /// <summary>
        /// Fills infos from the file; false when the file is missing or cannot be read.
        /// </summary>
        public static bool ReadInfos(List<MaterialInfo> infos)
        {
            return ReadList(FILE_NAME, infos);
        }

        public static void SaveInfos(List<MaterialInfo> infos)
        {
            SaveList(FILE_NAME, infos);
        }

        /// <summary>
        /// Adds the backup materials whose name and shorthand the local list lacks, saves, and
        /// returns how many were added.
        /// </summary>
        public static int MergeInfos(List<MaterialInfo> backupInfos)
        {
            return MergeList(FILE_NAME, backupInfos, (i, b) => i.MaterialName == b.MaterialName && i.MaterialShorthand == b.MaterialShorthand);
        }

        /// <summary>
        /// Adds the backup entries that no entry of the file matches, saves, and returns how many
        /// were added.
        /// </summary>
        internal static int MergeList<T>(string fileName, List<T> backupInfos, Func<T, T, bool> matches)
        {
            var infos = new List<T>();
            ReadList(fileName, infos);
            var added = backupInfos.Where(b => !infos.Any(i => matches(i, b))).ToList();
            if (added.Count > 0)
            {
                infos.AddRange(added);
                SaveList(fileName, infos);
            }
            return added.Count;
        }

        internal static bool ReadList<T>(string fileName, List<T> infos)
        {
            string path = TechnicLibraryManager.GetInstance().DataBasePath + fileName;
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    infos.AddRange((List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(stream));
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("{0}:{1}", path, ex.Message), MODULE_NAME);
                return false;
            }
        }

        internal static void SaveList<T>(string fileName, List<T> infos)
        {
            using (var stream = File.Create(TechnicLibraryManager.GetInstance().DataBasePath + fileName))
            {
                new XmlSerializer(typeof(List<T>)).Serialize(stream, infos);
            }
        }
    }
}
