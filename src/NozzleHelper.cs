using System.Collections.Generic;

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
            return MaterialHelper.MergeList(FILE_NAME, backupInfos, (i, b) => i.NozzleType == b.NozzleType && i.NozzleDiameter == b.NozzleDiameter);
        }
    }
}
