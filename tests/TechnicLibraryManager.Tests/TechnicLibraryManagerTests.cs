using System.Data;
using System.IO;
using System.Linq;
using Bravevia.Laser.CommonControls;
using Xunit;

namespace TechnicLibraryManager.Tests
{
    public class TechnicLibraryManagerTests
    {
        [Fact]
        public void Initialize_CreatesTheTablesOfANewFile()
        {
            var dataTransfer = TestLibrary.Fresh(TestLibrary.NewFolder());

            Assert.True(dataTransfer.CheckDataBaseValidity(dataTransfer.DatabaseFullPath));
        }

        [Fact]
        public void Initialize_RebuildsAnOldMapTableWhoseKeyLacksRemark_KeepingItsRows()
        {
            string folder = TestLibrary.NewFolder();
            var old = new SQLiteDBAccess(folder + "LayerTechnicsDB.db3");
            old.ExecuteSql(@"Create table LayerTechnicMap(OID INTEGER Unique, LaserPower Decimal(18,3), Material varchar(30),
                MaterialThickness Decimal(18,3), ProcessType varchar(30), CutGas varchar(30), JetType varchar(30),
                JetDiameter Decimal(18,3), Remark Text, ModifyTime DateTime,
                Primary Key(LaserPower, Material, MaterialThickness, ProcessType, CutGas, JetType, JetDiameter));
                insert into LayerTechnicMap values(7, 500, 'Steel', 2, '切割', 'N2', '单层', 1.5, 'old', '2020-01-01');");

            var dataTransfer = TestLibrary.Fresh(folder);
            dataTransfer.InsertMapData(TestLibrary.Technic("Steel", "new"));

            var rows = dataTransfer.SelectAllMapData().Tables[0].Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { "7:old", "8:new" }, rows.Select(r => r["OID"] + ":" + r["Remark"]).OrderBy(s => s));
        }

        [Fact]
        public void Initialize_LeavesAFileThatIsNotADatabaseUnchanged()
        {
            string folder = TestLibrary.NewFolder();
            byte[] content = System.Text.Encoding.ASCII.GetBytes(new string('x', 4096));
            File.WriteAllBytes(folder + "LayerTechnicsDB.db3", content);

            var dataTransfer = TestLibrary.Fresh(folder);

            Assert.False(dataTransfer.VerifyPassword());
            Assert.Equal(content, File.ReadAllBytes(folder + "LayerTechnicsDB.db3"));
        }

        [Fact]
        public void SetPassword_KeysTheFile_AndLaterCallsAndReKeyingUseTheNewKey()
        {
            string file = TestLibrary.NewFolder() + "keyed.db3";
            var db = new SQLiteDBAccess(file);
            db.ExecuteSql("create table T(a)");

            db.SetPassword("first");
            Assert.Equal(1, db.ExecuteSql("insert into T values(1)"));
            db.SetPassword("second");

            Assert.Equal(1L, db.Query("select count(*) from T").Tables[0].Rows[0][0]);
            Assert.Empty(new SQLiteDBAccess(file).Query("select count(*) from T").Tables);
            Assert.Single(new SQLiteDBAccess(file, "second").Query("select count(*) from T").Tables);
        }

        [Fact]
        public void InsertTechnic_StoresTheMapRowAndLayers_AndRefusesTheSameTechnicAgain()
        {
            var dataTransfer = TestLibrary.Shared;
            var technic = TestLibrary.Technic("Insert");
            int count = TestLibrary.OIDs(dataTransfer).Count;

            int oid = TestLibrary.Insert(technic, "[0]={Power=80,Speed=100},[1]={Power=60,Gas={Type=N2,Pressure=8}}");

            Assert.Equal(count + 1, TestLibrary.OIDs(dataTransfer).Count);
            var layers = TestLibrary.Layers(dataTransfer, oid);
            Assert.Equal(2, layers.Count);
            Assert.Equal("{Power=80,Speed=100}", layers[0]);
            Assert.Equal("{Power=60,Gas={Type=N2,Pressure=8}}", layers[1]);

            Assert.False(TechnicLibraryManager.InsertTechnic("TechnicLibrary_LayerParams={[0]={Power=1}}", TestLibrary.Technic("Insert")));
            Assert.Equal(count + 1, TestLibrary.OIDs(dataTransfer).Count);
            Assert.Equal(2, TestLibrary.Layers(dataTransfer, oid).Count);

            TestLibrary.Insert(TestLibrary.Technic("Insert", "another remark"), "[0]={Power=1}");
            Assert.Equal(count + 2, TestLibrary.OIDs(dataTransfer).Count);
        }

        [Fact]
        public void InsertTechnic_StoresLengthsInMillimetres()
        {
            var dataTransfer = TestLibrary.Shared;
            UnitService.UnitSystem = 1;
            try
            {
                int oid = TestLibrary.Insert(TestLibrary.Technic("Inches", thickness: "0.5", diameter: "0.05"), "[0]={Power=1}");

                var row = dataTransfer.SelectAllMapData().Tables[0].Select("OID=" + oid)[0];
                Assert.Equal(12.7, System.Convert.ToDouble(row["MaterialThickness"]), 6);
                Assert.Equal(1.27, System.Convert.ToDouble(row["JetDiameter"]), 6);
            }
            finally
            {
                UnitService.UnitSystem = 0;
            }
        }

        [Fact]
        public void UpdateTechnic_ChangesTheLayersOfThatTechnicOnly()
        {
            var dataTransfer = TestLibrary.Shared;
            int other = TestLibrary.Insert(TestLibrary.Technic("UpdateOther"), "[0]={Power=10},[1]={Power=20}");
            int oid = TestLibrary.Insert(TestLibrary.Technic("Update"), "[0]={Power=10},[1]={Power=20}");

            // The text the edit dialog hands back: the selected layers, one per line.
            Assert.True(TechnicLibraryManager.UpdateTechnic(oid, "\r\t\r[0]={Power=11}\r[1]={Power=22,Lift={Height=3}}\r"));

            Assert.Equal("{Power=11}", TestLibrary.Layers(dataTransfer, oid)[0]);
            Assert.Equal("{Power=22,Lift={Height=3}}", TestLibrary.Layers(dataTransfer, oid)[1]);
            Assert.Equal(new[] { "{Power=10}", "{Power=20}" }, TestLibrary.Layers(dataTransfer, other).Values);
        }

        [Fact]
        public void DeleteTechnics_RemovesTheTechnicAndItsLayers()
        {
            var dataTransfer = TestLibrary.Shared;
            int kept = TestLibrary.Insert(TestLibrary.Technic("DeleteKept"), "[0]={Power=1}");
            int deleted = TestLibrary.Insert(TestLibrary.Technic("Deleted"), "[0]={Power=1},[1]={Power=2}");

            Assert.NotEqual(-1, dataTransfer.DeleteTechnics(deleted));

            Assert.DoesNotContain(deleted, TestLibrary.OIDs(dataTransfer));
            Assert.Empty(TestLibrary.Layers(dataTransfer, deleted));
            Assert.Contains(kept, TestLibrary.OIDs(dataTransfer));
            Assert.Single(TestLibrary.Layers(dataTransfer, kept));
        }
    }
}
