using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TechnicLibraryManager.Tests
{
    public class BackupRestoreTests
    {
        [Fact]
        public void BackupThenRestore_RestoresTheMissingTechnicMaterialAndNozzle()
        {
            var dataTransfer = TestLibrary.Shared;
            int deleted = TestLibrary.Insert(TestLibrary.Technic("BackupDeleted"), "[0]={Power=1},[1]={Power=2}");
            int kept = TestLibrary.Insert(TestLibrary.Technic("BackupKept"), "[0]={Power=3}");
            MaterialHelper.SaveInfos(new List<MaterialInfo>
            {
                new MaterialInfo { MaterialName = "碳钢", MaterialShorthand = "CS" },
                new MaterialInfo { MaterialName = "不锈钢", MaterialShorthand = "SS" }
            });
            MaterialHelper.SaveList("NozzleInfo.xml", new List<NozzleInfo>
            {
                new NozzleInfo { NozzleType = "S", Name = "单层", NozzleDiameter = 1.0 },
                new NozzleInfo { NozzleType = "D", Name = "Abc", NozzleDiameter = 1.5 }
            });
            string backupFile = TestLibrary.NewFolder() + "backup.dat";

            dataTransfer.SaveBackupData(backupFile, new List<int> { deleted, kept });
            dataTransfer.BackUpMaterialMaintain(backupFile);
            dataTransfer.BackUpNozzleInfo(backupFile);

            Assert.True(dataTransfer.CheckDataBaseValidity(backupFile));
            string otherFile = TestLibrary.NewFolder() + "other.dat";
            new SQLiteDBAccess(otherFile).ExecuteSql("create table Other(a)");
            Assert.False(dataTransfer.CheckDataBaseValidity(otherFile));

            dataTransfer.DeleteTechnics(deleted);
            MaterialHelper.SaveInfos(new List<MaterialInfo> { new MaterialInfo { MaterialName = "碳钢", MaterialShorthand = "CS" } });
            MaterialHelper.SaveList("NozzleInfo.xml", new List<NozzleInfo> { new NozzleInfo { NozzleType = "S", Name = "单层", NozzleDiameter = 1.0 } });

            var imports = dataTransfer.ParseBackupData(dataTransfer.GetAllBackupDatas(backupFile));
            Assert.Equal(new[] { "BackupDeleted:成功", "BackupKept:工艺冲突" }, imports.Select(i => i.Material + ":" + i.ParseResult).OrderBy(s => s));

            Assert.Equal(1, dataTransfer.RestoreBackupData(backupFile, "Skip", imports));
            int restored = TestLibrary.OIDs(dataTransfer).Max();
            Assert.Equal("BackupDeleted", dataTransfer.SelectAllMapData().Tables[0].Select("OID=" + restored)[0]["Material"]);
            Assert.Equal(new[] { "{Power=1}", "{Power=2}" }, TestLibrary.Layers(dataTransfer, restored).Values);
            Assert.Equal(new[] { "{Power=3}" }, TestLibrary.Layers(dataTransfer, kept).Values);

            Assert.Equal(1, dataTransfer.RestoreMaterialMaintain(backupFile));
            Assert.Equal(1, dataTransfer.RestoreNozzleInfo(backupFile));
            var materials = new List<MaterialInfo>();
            Assert.True(MaterialHelper.ReadInfos(materials));
            Assert.Equal(new[] { "不锈钢:SS", "碳钢:CS" }, materials.Select(m => m.MaterialName + ":" + m.MaterialShorthand).OrderBy(s => s));
            var nozzles = new List<NozzleInfo>();
            Assert.True(NozzleHelper.ReadInfos(nozzles));
            Assert.Equal(new[] { "D:Abc:1.5", "S:单层:1" }, nozzles.Select(n => n.NozzleType + ":" + n.Name + ":" + n.NozzleDiameter).OrderBy(s => s));
        }

        [Fact]
        public void RestoreBackupData_Cover_UpdatesTheLocalTechnicWithTheSameKeyNotTheBackupOID()
        {
            var dataTransfer = TestLibrary.Shared;
            int backupOID = TestLibrary.Insert(TestLibrary.Technic("Cover"), "[0]={Power=9}");
            string backupFile = TestLibrary.NewFolder() + "cover.dat";
            dataTransfer.SaveBackupData(backupFile, new List<int> { backupOID });

            // Here the backup's OID names another technic, and the same technic has a new OID.
            dataTransfer.DeleteTechnics(backupOID);
            Assert.Equal(backupOID, TestLibrary.Insert(TestLibrary.Technic("CoverOther"), "[0]={Power=5}"));
            int localOID = TestLibrary.Insert(TestLibrary.Technic("Cover"), "[0]={Power=1}");

            var imports = dataTransfer.ParseBackupData(dataTransfer.GetAllBackupDatas(backupFile));
            Assert.Equal(1, dataTransfer.RestoreBackupData(backupFile, "Cover", imports));

            Assert.Equal("{Power=9}", TestLibrary.Layers(dataTransfer, localOID)[0]);
            Assert.Equal("{Power=5}", TestLibrary.Layers(dataTransfer, backupOID)[0]);
        }

        [Fact]
        public void ParseBackupData_EndsTheTechnicInfoWithTheRemark()
        {
            var technic = new LayerTechnicMap { OID = 1, LaserPower = 500, Material = "Remarked", MaterialThickness = 2, JetDiameter = 1.5, Remark = "Fast" };

            var imports = TestLibrary.Shared.ParseBackupData(new List<LayerTechnicMap> { technic });

            Assert.EndsWith("-1.5-Fast", imports.Single().TechnicInfo);
        }

        [Fact]
        public void Helpers_ReadInfosOfAMissingFileIsFalse_AndMergeAddsNothingAlreadyPresent()
        {
            TechnicLibraryManager.GetInstance().DataBasePath = TestLibrary.NewFolder();
            try
            {
                Assert.False(MaterialHelper.ReadInfos(new List<MaterialInfo>()));
                Assert.False(NozzleHelper.ReadInfos(new List<NozzleInfo>()));

                var material = new MaterialInfo { MaterialName = "铝", MaterialShorthand = "AL" };
                Assert.Equal(1, MaterialHelper.MergeInfos(new List<MaterialInfo> { material }));
                Assert.Equal(0, MaterialHelper.MergeInfos(new List<MaterialInfo> { new MaterialInfo { MaterialName = "铝", MaterialShorthand = "AL" } }));
                var nozzle = new NozzleInfo { NozzleType = "S", Name = "单层", NozzleDiameter = 2 };
                Assert.Equal(1, NozzleHelper.MergeInfos(new List<NozzleInfo> { nozzle }));
                Assert.Equal(0, NozzleHelper.MergeInfos(new List<NozzleInfo> { new NozzleInfo { NozzleType = "S", Name = "other", NozzleDiameter = 2 } }));
            }
            finally
            {
                _ = TestLibrary.Shared;
            }
        }
    }
}
