using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

// DataTransfer and TechnicLibraryManager are singletons, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TechnicLibraryManager.Tests
{
    /// <summary>
    /// The library the tests share: one database in a temporary folder, set as DataBasePath and
    /// initialized once, as a host does.
    /// </summary>
    internal static class TestLibrary
    {
        private static readonly string sharedFolder = NewFolder();

        public static DataTransfer Shared
        {
            get
            {
                TechnicLibraryManager.GetInstance().DataBasePath = sharedFolder;
                DataTransfer.GetInstance().Initialize();
                return DataTransfer.GetInstance();
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "TechnicLibraryTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// A DataTransfer of its own, made through the private constructor, on a database in
        /// folder; DataBasePath is left pointing there.
        /// </summary>
        public static DataTransfer Fresh(string folder)
        {
            TechnicLibraryManager.GetInstance().DataBasePath = folder;
            var dataTransfer = (DataTransfer)Activator.CreateInstance(typeof(DataTransfer), nonPublic: true);
            dataTransfer.Initialize();
            return dataTransfer;
        }

        /// <summary>
        /// A technic as TechnicInfoPage.TechnicInfoDic holds it: texts, lengths in the display unit.
        /// </summary>
        public static Dictionary<object, object> Technic(string material, string remark = "", string thickness = "2.00", string diameter = "1.50")
        {
            return new Dictionary<object, object>
            {
                { "LaserPower", "500" },
                { "Material", material },
                { "MaterialThickness", thickness },
                { "ProcessType", "切割" },
                { "CutGas", "N2" },
                { "JetType", "单层" },
                { "JetDiameter", diameter },
                { "Remark", remark }
            };
        }

        /// <summary>
        /// Stores a technic through InsertTechnic, as ManagerPage does, and returns its OID, the
        /// largest one.
        /// </summary>
        public static int Insert(Dictionary<object, object> technic, string layers)
        {
            Assert.True(TechnicLibraryManager.InsertTechnic("TechnicLibrary_LayerParams={" + layers + "}", technic));
            return OIDs(Shared).Max();
        }

        public static List<int> OIDs(DataTransfer dataTransfer)
        {
            return dataTransfer.SelectAllMapData().Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["OID"])).ToList();
        }

        public static Dictionary<long, string> Layers(DataTransfer dataTransfer, int mapID)
        {
            return dataTransfer.GetSelectedLayerTechnics(mapID).Tables[0].Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToInt64(r["LayerIndex"]), r => r["LayerParams"].ToString());
        }
    }
}
