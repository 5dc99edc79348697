using System.Collections.Generic;
using System.Linq;

namespace TechnicLibraryManager
{
    /// <summary>
    /// Keeps the nozzle list in NozzleInfo.xml beside the technic database.
    /// </summary>
    public static class NozzleHelper
    {
        private const string FILE_NAME = "NozzleInfo.xml";

        /// <summary>
        /// Fills infos from the file; false when the file is missing or cannot be read.
        /// </summary>
        public static bool ReadInfos(List<NozzleInfo> infos)
        {
            return MaterialHelper.ReadList(FILE_NAME, infos);
        }

        /// <summary>
        /// Adds the backup nozzles whose type and diameter the local list lacks, saves, and
        /// returns how many were added.
        /// </summary>
        public static int MergeInfos(List<NozzleInfo> backupInfos)
        {
            var infos = new List<NozzleInfo>();
            ReadInfos(infos);
            var added = backupInfos.Where(b => !infos.Any(i => i.NozzleType == b.NozzleType && i.NozzleDiameter == b.NozzleDiameter)).ToList();
            if (added.Count > 0)
            {
                infos.AddRange(added);
                MaterialHelper.SaveList(FILE_NAME, infos);
            }
            return added.Count;
        }
    }
}
