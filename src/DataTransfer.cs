/*
 * Manages a SQLite library of laser process technics: one LayerTechnicMap row per technic,
 * identified by eight key fields, and any number of SingleLayerTechnics rows holding per-layer
 * parameter text. The class is a lazily created singleton. Initialize must run first: it checks
 * the key, creates missing tables, rebuilds old map tables and adds the delete trigger. Backup
 * writes the schema into a separate file, then copies selected rows into it by attaching that file
 * under a fixed alias. Restore attaches a backup file, marks each technic as new or conflicting,
 * then inserts new ones and overwrites the layers of conflicting ones. Material and nozzle lists
 * are copied to and from the backup through their helper classes.
 */
using Bravevia.Laser.CommonControls;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace TechnicLibraryManager
{
    /// <summary>
    /// Singleton data layer. DBAccess and Password are set by Initialize and shared by every query
    /// afterwards, so all other members assume Initialize has succeeded.
    /// </summary>
    public class DataTransfer
    {
        #region 字段

        /// <summary>
        /// Lock object used only by the second null check in GetInstance.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Tag passed to every Log call in this class.
        /// </summary>
        private const string MODULE_NAME = "TechnicLibraryManager.DataTransfer";

        private const string LAYERTECHNICS_DB_FILENAME = "LayerTechnicsDB.db3";

        private const string LAYERTECHNICS_DBNAME = "LayerTechnicsDB";

        private const string BACKUP_DBNAME = "backupDB";

        private const string MAP_TABLE_NAME = "LayerTechnicMap";

        private const string SINGLE_LAYERPARAMS_TABLE_NAME = "SingleLayerTechnics";

        /// <summary>
        /// Number of technic IDs copied per transaction in SaveBackupData; larger selections are
        /// split into chunks of this size.
        /// </summary>
        private const int MAX_COUNT = 10000;

        //供SQLiteDataAdapter使用的分页数据修改用的是Insert Update Delete
        //且最大主键数为8，所以修改数据库结构时要保持各插入操作仅接受8个参数
        private const int MAP_TABLE_PRIMARY_KEY_MAX = 8;

        //唯一的DataTransfer实例
        static DataTransfer uniqueDataTransfer;

        /// <summary>
        /// Set only after every Initialize step has succeeded, so a failed or rejected call lets a
        /// later call try again.
        /// </summary>
        private bool hasInitialized;

        #endregion

        #region 属性
        internal string DatabaseFullPath
        {
            // The two parts are joined with no separator, so DataBasePath must already end with
            // one for the file to land inside that folder.
            get { return TechnicLibraryManager.GetInstance().DataBasePath + LAYERTECHNICS_DB_FILENAME; }
        }

        /// <summary>
        /// Connection wrapper for the local library, created in Initialize with the current
        /// Password.
        /// </summary>
        private SQLiteDBAccess DBAccess { get; set; }

        /// <summary>
        /// Key for the local file. It is also used to open backup files in BuildBackupDatabase and
        /// CheckDataBaseValidity, so those are written and read with the same key.
        /// </summary>
        internal string Password { get; set; } = string.Empty;

        #endregion

        /// <summary>
        /// Private so GetInstance is the only way to get an instance.
        /// </summary>
        private DataTransfer() { }

        /// <summary>
        /// 获得DataTransfer的实例
        /// </summary>
        /// <returns>返回唯一的DataTransfer实例</returns>
        public static DataTransfer GetInstance()
        {
            // The first check skips the lock once the instance exists; the second check, under the
            // lock, stops two threads that both saw null from each creating an instance.
            if (uniqueDataTransfer == null)
            {
                lock (Locker)
                {
                    //双重锁定，提高效率
                    if (uniqueDataTransfer == null)
                    {
                        uniqueDataTransfer = new DataTransfer();
                    }
                }
            }
            return uniqueDataTransfer;
        }

        /// <summary>
        /// Calls after the first successful one do nothing, so a new password takes effect only if
        /// the earlier call failed. Exceptions are logged and swallowed, and the caller is not told
        /// whether the call worked.
        /// </summary>
        public void Initialize(string password = "")
        {
            if (hasInitialized)
            {
                return;
            }
            try
            {
                Password = password;
                DBAccess = new SQLiteDBAccess(DatabaseFullPath, Password);
                // The key is checked only when the file already exists; otherwise the schema steps
                // below run directly on a new database.
                if (File.Exists(DatabaseFullPath)
                    && !VerifyPassword())
                {
                    var errorInfo = Localizer.LS("TechnicLibraryManager.CannotOpenDb","文件被加密或者文件不是数据库文件，请解密或删除文件后再使用软件");
                    Log.Error(string.Format("{0}:{1}", DatabaseFullPath, errorInfo), MODULE_NAME);
                    // Returns before any schema step, so a file that cannot be opened is left
                    // unchanged and hasInitialized stays false.
                    return;
                }
                // Order matters: the map table must exist before
                // UpgradePrimaryKeysInMapTableSchema reads its columns, and the trigger is created
                // last because the upgrade drops LayerTechnicMap, and SQLite drops that table's
                // triggers along with it.
                CreateSingleLayerTableSchema(DBAccess);
                CreateMapTableSchema(DBAccess);
                UpgradePrimaryKeysInMapTableSchema(DBAccess);
                CreateTrigger(DBAccess);
                hasInitialized = true;
            }
            catch (Exception ex)
            {
                Log.Inner(string.Format("DataTransfer ctor. error:{0}.", ex.Message), MODULE_NAME);
                return;
            }
        }

        /// <summary>
        /// Opening a SQLite connection does not read the file yet. Setting the same password again
        /// and reading the schema force the file to be read with the current key, so a wrong key
        /// or a non-database file throws here and the method returns false.
        /// </summary>
        internal bool VerifyPassword()
        {
            var connection = new System.Data.SQLite.SQLiteConnection();
            connection.ConnectionString = string.Format("Data Source={0}", DatabaseFullPath);

            // With an empty password no key is set, so an unencrypted file passes and an encrypted
            // one fails on the schema read.
            if (Password.Length > 0)
            {
                connection.SetPassword(Password);
            }

            try
            {
                connection.Open();
                connection.ChangePassword(Password);
                // SQLite3 Multiple Ciphers skips a change to the same empty key without reading
                // the file, so the schema is read as well.
                using (var command = new System.Data.SQLite.SQLiteCommand("select count(*) from sqlite_master", connection))
                {
                    command.ExecuteScalar();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Inner(ex.Message, MODULE_NAME);
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the check never leaves a connection open.
                connection.Close();
            }
        }

        /// <summary>
        /// 通过备份文件的路径，获得所有的工艺信息
        /// </summary>
        /// <param name="backupFilePath">备份文件路径</param>
        /// <returns>所有的工艺信息</returns>
        internal List<LayerTechnicMap> GetAllBackupDatas(string backupFilePath)
        {
            // The ATTACH statement is put in front of the select in one command text, so the
            // backup file is reachable as backupDB.LayerTechnicMap within the same call.
            var query = string.Format("{0} select * from {1}.{2}"
                , GetAttachString(backupFilePath)
                , BACKUP_DBNAME
                , MAP_TABLE_NAME);

            var ds = DBAccess.Query(query);

            // Returns null, not an empty list, when the backup has no technics or the query fails;
            // callers must check for null.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            List<LayerTechnicMap> Datas = new List<LayerTechnicMap>();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Each TryParse that fails leaves its value at 0, so a bad cell becomes 0 instead
                // of throwing.
                int mapID;
                int.TryParse(row["OID"].ToString(), out mapID);
                double procPower;
                double.TryParse(row["LaserPower"].ToString(), out procPower);
                double matThickness;
                double.TryParse(row["MaterialThickness"].ToString(), out matThickness);
                double Diameter;
                double.TryParse(row["JetDiameter"].ToString(), out Diameter);
                Datas.Add(new LayerTechnicMap()
                {
                    OID = mapID,
                    LaserPower = procPower,
                    Material = row["Material"].ToString(),
                    MaterialThickness = matThickness,
                    ProcessType = row["ProcessType"].ToString(),
                    CutGas = row["CutGas"].ToString(),
                    JetType = row["JetType"].ToString(),
                    JetDiameter = Diameter,
                    Remark = row["Remark"].ToString()
                });
            }
            return Datas;
        }

        /// <summary>
        /// A file is accepted only when both LayerTechnicMap and SingleLayerTechnics exist in it.
        /// It is opened with the current Password, so a backup written under another key fails its
        /// queries and gives false.
        /// </summary>
        internal bool CheckDataBaseValidity(string databaseFilePath)
        {
            var query = string.Format("select Count(*) as count from sqlite_master where type='table' and name='{0}';",MAP_TABLE_NAME);
            var query1 = string.Format("select Count(*) as count from sqlite_master where type='table' and name='{0}'", SINGLE_LAYERPARAMS_TABLE_NAME);
            var dbAccess = new SQLiteDBAccess(databaseFilePath, Password);
            var ds = dbAccess.Query(query);
            var ds1 = dbAccess.Query(query1);

            int tableExist;
            int tableExist1;
            // count(*) always returns one row, so Rows[0] exists whenever a table came back; a
            // null result or a failed parse gives false.
            bool isExist1 = ds != null && ds1 != null 
                            && ds.Tables.Count != 0 && ds1.Tables.Count != 0 
                            && int.TryParse(ds.Tables[0].Rows[0]["count"].ToString(), out tableExist) 
                            && int.TryParse(ds1.Tables[0].Rows[0]["count"].ToString(), out tableExist1)
                            && tableExist != 0 && tableExist1 != 0;
            if (!isExist1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one view model per backup technic, all checked and marked not restored.
        /// ParseResult holds a localized conflict or success text, and RestoreBackupData later
        /// groups by that exact text.
        /// </summary>
        internal List<ImportViewModel> ParseBackupData(List<LayerTechnicMap> backupTechnics)
        {
            var importViewModels = new List<ImportViewModel>();
            foreach (var backupTechnic in backupTechnics)
            {
                Dictionary<Object, Object> technicInfos = new Dictionary<object, object>
                {
                    {"LaserPower",backupTechnic.LaserPower},
                    {"Material",backupTechnic.Material},
                    {"MaterialThickness",backupTechnic.MaterialThickness},
                    {"ProcessType",backupTechnic.ProcessType},
                    {"CutGas",backupTechnic.CutGas},
                    {"JetType",backupTechnic.JetType},
                    {"JetDiameter",backupTechnic.JetDiameter},
                    {"Remark",backupTechnic.Remark}
                };

                // True when a local technic already has all eight key fields equal to this backup
                // technic, which makes it a conflict.
                var Repeat = CheckRepeatData(technicInfos);

                var importViewModel = new ImportViewModel()
                {
                    MapID = backupTechnic.OID,
                    IsChecked = true,
                    LaserPower = backupTechnic.LaserPower,
                    Material = backupTechnic.Material,
                    MaterialThickness = backupTechnic.MaterialThickness,
                    ProcessType = backupTechnic.ProcessType,
                    CutGas = backupTechnic.CutGas,
                    JetType = backupTechnic.JetType,
                    JetDiameter = backupTechnic.JetDiameter,
                    Remark = backupTechnic.Remark,
                    TechnicInfo = string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}{7}",
                        backupTechnic.LaserPower,
                        backupTechnic.Material,
                        backupTechnic.MaterialThickness,
                        backupTechnic.ProcessType,
                        backupTechnic.CutGas,
                        backupTechnic.JetType,
                        backupTechnic.JetDiameter,
                        backupTechnic.Remark==string.Empty?"": ("-"+backupTechnic.Remark)),
                    ParseResult = Repeat? Localizer.LS("UI.RepeatTechnic","工艺冲突") :Localizer.LS("UI.Success","成功"),
                    ImportStatus =Localizer.LS("UI.NotRestored","未还原")
                };

                importViewModels.Add(importViewModel);
            }
            return importViewModels;
        }

        /// <summary>
        /// Groups the view models by ParseResult and returns how many technics were restored.
        /// conflictSolution "Skip" leaves conflicting technics out; any other value overwrites
        /// them. A failure in one technic is logged and the loop moves on, so the count can be
        /// lower than the number of view models.
        /// </summary>
        internal int RestoreBackupData(string backUpFilePath, string conflictSolution, List<ImportViewModel> importViewModels)
        {
            var importedResult = 0;
            //获得不同状态的工艺
            var groups = from importViewModel in importViewModels group importViewModel by importViewModel.ParseResult;
            foreach (var group in groups)
            {
                // Any key other than the localized success text counts as a conflict. The language
                // must therefore be the same as when ParseBackupData ran, or every group is
                // treated as a conflict.
                var repeat = group.Key == Localizer.LS("UI.Success","成功") ? false : true;
                //跳过重复
                if (repeat && conflictSolution == "Skip")
                {
                    continue;
                }
                foreach (ImportViewModel vm in group)
                {
                    try
                    {
                        //获得							路径获得要还原的工艺参数
                        DataSet ds = GetLayerParamsFromBackupData(backUpFilePath, vm.MapID);

                        // A backup technic with no layer rows is skipped. It is not counted and
                        // its status stays as it was.
                        if (ds == null || ds.Tables[0].Rows.Count == 0)
                        {
                            continue;
                        }

                        // Throws when LayerIndex repeats within a technic; the catch below then
                        // logs it and counts nothing for that technic.
                        Dictionary<Object, Object> layers = ExtractLayerParams(ds);

                        // For a conflict, the local technic with the same key fields is updated;
                        // its OID may differ from vm.MapID, the OID read from the backup file.
                        // Only layers whose MapID and LayerIndex already exist locally are
                        // updated, and no new layers are added.
                        if (repeat)
                        {
                            // Returns 0 when no local row matches, and the updates below then
                            // change no rows.
                            var localMapID = GetMapID(ExtractTechnicInfo(vm));
                            UpdateModifyTime(localMapID);
                            UpdateSingleTechnicsData(localMapID, layers);
                        }
                        else
                        {
                            Dictionary<Object, Object> technicInfos = ExtractTechnicInfo(vm);

                            // Must run directly before InsertTechnicsData: the layer inserts
                            // attach to max(OID), which is the row inserted here only while no
                            // other map row is added in between.
                            InsertMapData(technicInfos);

                            InsertTechnicsData(layers);
                        }
                        // Only technics that reach this line are marked done and counted; skipped
                        // or failed ones keep their earlier status.
                        vm.ImportStatus = Localizer.LS("UI.RestoreTechnicCompleted","完成");
                        importedResult += 1;//导入成功
                    }
                    catch (Exception ex)
                    {
                        Log.Error("RestoreBackupData error:" + ex.Message,MODULE_NAME);
                    }
                }
            }
            return importedResult;
        }

        /// <summary>
        /// Maps each LayerIndex to its LayerParams text. Dictionary.Add throws when an index
        /// repeats, and an empty or missing result throws as well.
        /// </summary>
        private Dictionary<object, object> ExtractLayerParams(DataSet ds)
        {
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                throw new Exception("error backup file");
            }
            var layers = new Dictionary<Object, Object>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                
                layers.Add(row["LayerIndex"], row["LayerParams"]);
            }

            return layers;
        }

        /// <summary>
        /// Builds the same eight-key dictionary shape that CheckRepeatData, GetMapID, InsertMapData
        /// and UpdateTechnicInfos read by name.
        /// </summary>
        private Dictionary<object, object> ExtractTechnicInfo(ImportViewModel importViewModel)
        {
            return new Dictionary<object, object>
            {
                {"LaserPower",importViewModel.LaserPower},
                {"Material",importViewModel.Material },
                {"MaterialThickness",importViewModel.MaterialThickness },
                {"ProcessType",importViewModel.ProcessType},
                {"CutGas",importViewModel.CutGas },
                {"JetType",importViewModel.JetType },
                {"JetDiameter",importViewModel.JetDiameter },
                {"Remark",importViewModel.Remark }
            };
        }

        /// <summary>
        /// Reads the layer rows stored under one map OID in the attached backup; mapID is the OID
        /// as stored in the backup file.
        /// </summary>
        private DataSet GetLayerParamsFromBackupData(string backupFilePath, int mapID)
        {
            string query = string.Format("{0} select * from {1}.{2} where MapID=@MapID"
                , GetAttachString(backupFilePath)
                , BACKUP_DBNAME
                , SINGLE_LAYERPARAMS_TABLE_NAME);
            var param = new Dictionary<string, object> { { "@MapID", mapID } };
            return DBAccess.Query(query, param);
        }

        /// <summary>
        /// Returns 0 when the backup has no MaterialMaintain table or no rows in it; otherwise the
        /// rows go to MaterialHelper.MergeInfos and its result is returned.
        /// </summary>
        public int RestoreMaterialMaintain(string backUpFilePath)
        {
            if (!IsTableExistInDatabase(backUpFilePath, "MaterialMaintain"))
            {
                return 0;
            }
            string query = string.Format("{0} select * from {1}.MaterialMaintain"
                , GetAttachString(backUpFilePath)
                , BACKUP_DBNAME);
            DataSet ds = DBAccess.Query(query);
            if (ds == null || ds.Tables.Count <= 0 || ds.Tables[0].Rows.Count <= 0)
            {
                return 0;
            }

            List<MaterialInfo> backupInfos = new List<MaterialInfo>();
            foreach (DataRow dataRow in ds.Tables[0].Rows)
            {
                backupInfos.Add(new MaterialInfo
                {
                    MaterialName = dataRow["Name"].ToString(),
                    MaterialShorthand = dataRow["Shorthand"].ToString()
                });
            }

            return MaterialHelper.MergeInfos(backupInfos);
        }

        /// <summary>
        /// Reverses the "Type(Name)" packing that BackUpNozzleInfo writes into NozzleType. Returns
        /// 0 when the table is missing or empty, and otherwise returns NozzleHelper.MergeInfos's
        /// result.
        /// </summary>
        public int RestoreNozzleInfo(string backUpFilePath)
        {
            if (!IsTableExistInDatabase(backUpFilePath, "NozzleInfo"))
            {
                return 0;
            }

            string query = string.Format("{0} select * from {1}.NozzleInfo"
                , GetAttachString(backUpFilePath)
                , BACKUP_DBNAME);
            DataSet ds = DBAccess.Query(query);
            if (ds == null || ds.Tables.Count <= 0 || ds.Tables[0].Rows.Count <= 0)
            {
                return 0;
            }

            List<NozzleInfo> backupInfos = new List<NozzleInfo>();
            foreach (DataRow dataRow in ds.Tables[0].Rows)
            {
                var nozzleType = dataRow["NozzleType"].ToString();
                var index = nozzleType.IndexOf("(");

                // For "S(Single)" the "(" is at index 1, so the type is "S" and the name is
                // Substring(2, 9 - 1 - 2), which is "Single". The last character is dropped on the
                // assumption that it is ")". With no "(", or one at index 0, the whole text
                // becomes the type and the name is left empty.
                var newType = index > 0 ? nozzleType.Substring(0, index) : nozzleType;
                var newName = index > 0 ? nozzleType.Substring(index + 1, nozzleType.Length - index - 2) : string.Empty;
                // An empty name gets a default label: the single-layer text for type "S" and the
                // double-layer text for any other type.
                if (string.IsNullOrWhiteSpace(newName))
                {
                    newName = string.Compare(newType, "S") == 0 ? Localizer.LS("UI.SingleJet", "单层")
                        : Localizer.LS("UI.DoubleJet", "双层");
                }

                backupInfos.Add(new NozzleInfo
                {
                    NozzleType = newType,
                    Name = newName,
                    NozzleDiameter = Convert.ToDouble(dataRow["NozzleDiameter"].ToString())
                });
            }

            return NozzleHelper.MergeInfos(backupInfos);
        }

        /// <summary>
        /// 创建保存备份数据的表，并填入要备份的数据
        /// </summary>
        /// <param name="saveFilePath">要保存的备份文件的路径</param>
        /// <param name="selectedIDList">要备份的工艺ID列表</param>
        internal void SaveBackupData(string saveFilePath, List<int> selectedIDList)
        {
            // The schema is created first, then the IDs are copied in chunks of MAX_COUNT, each
            // chunk in its own transaction. For 25000 IDs, times is 3 and the chunks hold 10000,
            // 10000 and 25000 - 20000 = 5000 IDs.
            var idCount = selectedIDList.Count;
            BuildBackupDatabase(saveFilePath);
            var times = selectedIDList.Count / MAX_COUNT + 1;
            for (int i = 0; i < times; i++)
            {
                var curMaxCount = (i + 1) * MAX_COUNT > idCount ? idCount - (i * MAX_COUNT) : MAX_COUNT;
                var curIDList = selectedIDList.GetRange(i * MAX_COUNT, curMaxCount);
                InsertDataToBackUpDatabase(saveFilePath, curIDList);
            }
        }

        /// <summary>
        /// Creates in the target file every table the restore methods read, using the same schema
        /// code as the local library, so the map table's "select *" copy lines up column by column.
        /// </summary>
        private void BuildBackupDatabase(string backupPath)
        {
            SQLiteDBAccess dbAccess = new SQLiteDBAccess(backupPath, Password);
            //新建备份数据库的工艺表
            CreateMapTableSchema(dbAccess);
            //新建备份数据库的参数表
            CreateSingleLayerTableSchema(dbAccess);
            //新建备份数据库的参数表关系
            CreateTrigger(dbAccess);
            CreateMaterialMaintain(dbAccess);
            CreateNozzleInfo(dbAccess);
        }

        private string GetAttachString(string path)
        {
            // Doubles single quotes so the path stays inside the SQL string literal: a'b becomes
            // a''b. A null path is treated as an empty string.
            return string.Format("attach database '{0}' as '{1}';", (path ?? string.Empty).Replace("'", "''"), BACKUP_DBNAME);
        }

        /// <summary>
        /// Each ID gets two statements: one copies its map row unchanged, and one copies its layer
        /// rows without their OID. The backup therefore gives layer rows new autoincrement OIDs but
        /// keeps MapID linked to the copied map OID. The whole list runs in one transaction on the
        /// attached file.
        /// </summary>
        private void InsertDataToBackUpDatabase(string saveFilePath, List<int> selectedIDList)
        {
            List<QueryWithParams> queryWithParams = new List<QueryWithParams>();
            foreach (var id in selectedIDList)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Both statements use the same ID under two parameter names, @OID and @MapID.
                stringBuilder.Append("insert into {0}.{1} select * from {1} where OID=@OID;");
                stringBuilder.Append("insert into {0}.{2}(MapID,LayerIndex,LayerParams) select MapID,LayerIndex,LayerParams from {2} where MapID=@MapID;");
                QueryWithParams param = new QueryWithParams()
                {
                    CommandText = string.Format(stringBuilder.ToString(), BACKUP_DBNAME, MAP_TABLE_NAME,
                    SINGLE_LAYERPARAMS_TABLE_NAME),
                    Parameters = new Dictionary<string, object> { { "@OID", id }, { "@MapID", id } }
                };
                queryWithParams.Add(param);
            }

            //执行事务
            DBAccess.ExecuteSqlTranWithAttach(GetAttachString(saveFilePath), queryWithParams);
        }

        /// <summary>
        /// Copies the material list into the backup's MaterialMaintain table. It does nothing when
        /// ReadInfos fails or returns no items; otherwise all inserts run in one transaction on the
        /// attached file.
        /// </summary>
        public void BackUpMaterialMaintain(string saveFilePath)
        {
            List<MaterialInfo> materialInfos = new List<MaterialInfo>();
            if (!MaterialHelper.ReadInfos(materialInfos))
            {
                return;
            }
            if (materialInfos.Count <= 0)
            {
                return;
            }

            List<QueryWithParams> queryWithParams = new List<QueryWithParams>();
            foreach (var material in materialInfos)
            {
                QueryWithParams param = new QueryWithParams()
                {
                    CommandText = string.Format("insert into {0}.MaterialMaintain(Name, Shorthand) values(@Name, @Shorthand);", BACKUP_DBNAME),
                    Parameters = new Dictionary<string, object> { { "@Name", material.MaterialName }, { "@Shorthand", material.MaterialShorthand } }
                };
                queryWithParams.Add(param);
            }

            //执行事务
            DBAccess.ExecuteSqlTranWithAttach(GetAttachString(saveFilePath), queryWithParams);
        }

        /// <summary>
        /// Copies the nozzle list into the backup. Type and name are packed into one NozzleType
        /// text such as "S(Single)", which RestoreNozzleInfo later splits apart again.
        /// </summary>
        public void BackUpNozzleInfo(string saveFilePath)
        {
            List<NozzleInfo> nozzleInfos = new List<NozzleInfo>();
            if (!NozzleHelper.ReadInfos(nozzleInfos))
            {
                return;
            }
            if (nozzleInfos.Count <= 0)
            {
                return;
            }

            List<QueryWithParams> queryWithParams = new List<QueryWithParams>();
            foreach (var nozzle in nozzleInfos)
            {
                QueryWithParams param = new QueryWithParams()
                {
                    CommandText = string.Format("insert into {0}.NozzleInfo(NozzleType,NozzleDiameter) values(@NozzleType,@NozzleDiameter);", BACKUP_DBNAME),
                    Parameters = new Dictionary<string, object> {
                        { "@NozzleType", string.Format("{0}({1})", nozzle.NozzleType, nozzle.Name) },
                        { "@NozzleDiameter", nozzle.NozzleDiameter }
                    }
                };
                queryWithParams.Add(param);
            }

            //执行事务
            DBAccess.ExecuteSqlTranWithAttach(GetAttachString(saveFilePath), queryWithParams);
        }

        /// <summary>
        /// 创建工艺单层参数表模式
        /// </summary>
        /// <param name="dBAccess">创建表依赖SQLiteDBAccess的实例</param>
        private void CreateSingleLayerTableSchema(SQLiteDBAccess dBAccess)
        {
            string singleLayerParamsTableSchemaSql = @"Create table if not exists SingleLayerTechnics(
                            OID                INTEGER Primary Key AUTOINCREMENT,
                            MapID              INTEGER,
                            LayerIndex         INTEGER,     
                            LayerParams        TEXT,
                            Foreign key(MapID) references LayerTechnicMap(OID) On Delete cascade On Update cascade);";
            dBAccess.ExecuteSql(singleLayerParamsTableSchemaSql);
        }

        /// <summary>
        /// 创建工艺主表模式
        /// </summary>
        /// <param name="dBAccess">创建表依赖SQLiteDBAccess的实例</param>
        private void CreateMapTableSchema(SQLiteDBAccess dBAccess)
        {
            string mapTableSchemaSql = @"Create table if not exists LayerTechnicMap(
                            OID                 INTEGER Unique,
                            LaserPower          Decimal(18,3),
                            Material            varchar(30),
                            MaterialThickness   Decimal(18,3),
                            ProcessType         varchar(30),
                            CutGas              varchar(30),
                            JetType             varchar(30),
                            JetDiameter         Decimal(18,3),
                            Remark              Text,
                            ModifyTime          DateTime,
                            Primary Key(LaserPower, Material, MaterialThickness, ProcessType, CutGas, JetType, JetDiameter, Remark));";
            dBAccess.ExecuteSql(mapTableSchemaSql);
        }

        /// <summary>
        /// 获取LayerTechnicMap表的主键最大数量
        /// 用于判断LayerTechnicMap表是否是旧数据表结构
        /// </summary>
        /// <param name="dBAccess">创建表依赖SQLiteDBAccess的实例</param>
        /// <returns>LayerTechnicMap表的主键最大数量</returns>
        private long GetMapTablePrimaryKeyMax(SQLiteDBAccess dBAccess)
        {
            string sql = @"PRAGMA TABLE_INFO('LayerTechnicMap');";
            DataSet ds = dBAccess.Query(sql);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return 0;
            }

            long primaryKeyMax = 0;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // SQLite returns this column as a 64-bit integer, which is why it is cast to long.
                long primaryNum = (long)row["pk"];
                if (primaryNum > primaryKeyMax)
                {
                    primaryKeyMax = primaryNum;
                }
            }

            return primaryKeyMax;
        }

        /// <summary>
        /// 升级旧数据库中LayerTechnicMap表的主键数量
        /// </summary>
        /// <param name="dBAccess">创建表依赖SQLiteDBAccess的实例</param>
        private void UpgradePrimaryKeysInMapTableSchema(SQLiteDBAccess dBAccess)
        {
            if (GetMapTablePrimaryKeyMax(DBAccess) >= MAP_TABLE_PRIMARY_KEY_MAX)
            {
                return;
            }

            // The rows are copied to a temp table, the old table is dropped and created again with
            // the new key, and the rows are copied back by naming each column. Dropping the table
            // also drops the delete trigger, which is why Initialize calls CreateTrigger
            // afterwards.
            string mapTableSchemaSql = @"DROP TABLE IF EXISTS temp_LayerTechnicMap;
                            CREATE TABLE temp_LayerTechnicMap AS SELECT * FROM LayerTechnicMap;
                            DROP TABLE IF EXISTS LayerTechnicMap;

                            CREATE TABLE LayerTechnicMap(
                            OID                 INTEGER Unique,
                            LaserPower          Decimal(18,3),
                            Material            varchar(30),
                            MaterialThickness   Decimal(18,3),
                            ProcessType         varchar(30),
                            CutGas              varchar(30),
                            JetType             varchar(30),
                            JetDiameter         Decimal(18,3),
                            Remark              Text,
                            ModifyTime          DateTime,
                            Primary Key(LaserPower, Material, MaterialThickness, ProcessType, CutGas, JetType, JetDiameter, Remark));

                            INSERT INTO LayerTechnicMap (OID, LaserPower, Material, MaterialThickness, ProcessType, CutGas, JetType, JetDiameter, Remark, ModifyTime)
                                                  SELECT OID, LaserPower, Material, MaterialThickness, ProcessType, CutGas, JetType, JetDiameter, Remark, ModifyTime
                                                  FROM temp_LayerTechnicMap;

                            DROP TABLE temp_LayerTechnicMap;";
            dBAccess.ExecuteSql(mapTableSchemaSql);
        }

        /// <summary>
        /// 根据表关系创建触发器
        /// </summary>
        /// <param name="dBAccess">创建表依赖SQLiteDBAccess的实例</param>
        private void CreateTrigger(SQLiteDBAccess dBAccess)
        {
            string triggerSql = @"CREATE TRIGGER if not exists AfterDeletMap AFTER DELETE ON LayerTechnicMap 
                           FOR EACH ROW 
                           BEGIN 
                              DELETE FROM SingleLayerTechnics WHERE MapID = old.OID;
                           END;";
            dBAccess.ExecuteSql(triggerSql);
        }

        /// <summary>
        /// Only BuildBackupDatabase calls this, so the table is created in backup files and not in
        /// the local library by this class.
        /// </summary>
        private void CreateMaterialMaintain(SQLiteDBAccess dBAccess)
        {
            string materialMaintainSql = @"Create table if not exists MaterialMaintain(
                            Name              Text,
                            Shorthand         Text,
                            Primary Key(Name, Shorthand));";
            dBAccess.ExecuteSql(materialMaintainSql);
        }

        /// <summary>
        /// Like CreateMaterialMaintain, this runs only for backup files. The key (NozzleType,
        /// NozzleDiameter) covers the packed "Type(Name)" text.
        /// </summary>
        private void CreateNozzleInfo(SQLiteDBAccess dBAccess)
        {
            string nozzleInfoSql = @"Create table if not exists NozzleInfo(
                            NozzleType        Text,
                            NozzleDiameter    Decimal(18,3),
                            Primary Key(NozzleType,NozzleDiameter));";
            dBAccess.ExecuteSql(nozzleInfoSql);
        }

        /// <summary>
        /// Despite its parameter name, this method always looks in the file attached under
        /// BACKUP_DBNAME, never in the local library. The table name is passed as a parameter
        /// rather than formatted into the SQL.
        /// </summary>
        internal bool IsTableExistInDatabase(string dbFilePath, string tableName)
        {
            string query = string.Format("{0} select * from {1}.sqlite_master where type = 'table' and name = @TableName"
                , GetAttachString(dbFilePath)
                , BACKUP_DBNAME);
            var param = new Dictionary<string, object> { { "@TableName", tableName } };
            DataSet ds = DBAccess.Query(query, param);
            if (ds == null || ds.Tables.Count <= 0 || ds.Tables[0].Rows.Count <= 0)
            {
                return false;
            }
            return true;
        }

        internal DataSet SelectAllMapData()
        {
            string query = "select * from LayerTechnicMap";
            return DBAccess.Query(query);
        }

        /// <summary>
        /// Filters with exact equality on power and thickness, so the values passed must match the
        /// stored ones exactly.
        /// </summary>
        internal DataSet SelectFilterMapData(double laserPower, double materialThickness)
        {
            string query = "select * from LayerTechnicMap where LaserPower=@LaserPower and MaterialThickness=@MaterialThickness";
            var param = new Dictionary<string, object>
            {
                { "@LaserPower",laserPower },
                { "@MaterialThickness",materialThickness}
            };
            return DBAccess.Query(query,param);
        }

        /// <summary>
        /// Returns the layer index and parameter text of one technic, looked up by its map OID.
        /// </summary>
        internal DataSet GetSelectedLayerTechnics(int id)
        {
            string query = "select LayerIndex, LayerParams from SingleLayerTechnics where MapID=@MapID";
            var param = new Dictionary<string, object>
            {
                { "@MapID",id }
            };
            return DBAccess.Query(query, param);
        }

        /// <summary>
        /// 数据库（LayerTechnicMap表）是否已存在相同・激光功率・材料・材料厚度・加工类型
        /// ・辅助气体・喷嘴类型・喷嘴孔径 
        /// </summary>
        /// <param name="technicInfos">新输入的工艺信息</param>
        /// <param name="excludeID">被排除的ID</param>
        /// <returns>数据是否已存在</returns>
        internal bool CheckRepeatData(Dictionary<Object, Object> technicInfos, int? excludeID = null)
        {
            string query = @"select * from LayerTechnicMap 
                            where LaserPower=@LaserPower 
                                and Material=@Material 
                                and MaterialThickness=@MaterialThickness 
                                and ProcessType=@ProcessType 
                                and CutGas=@CutGas 
                                and JetType=@JetType 
                                and JetDiameter=@JetDiameter
                                and Remark=@Remark";

            if (excludeID.HasValue)
            {
                query += string.Format(" and OID!={0}", excludeID);
            }

            var param = new Dictionary<string, object>
            {
                {"@LaserPower",technicInfos["LaserPower"]},
                {"@Material",technicInfos["Material"] },
                {"@MaterialThickness",technicInfos["MaterialThickness"] },
                {"@ProcessType",technicInfos["ProcessType"]},
                {"@CutGas",technicInfos["CutGas"] },
                {"@JetType",technicInfos["JetType"] },
                {"@JetDiameter",technicInfos["JetDiameter"] },
                {"@Remark",technicInfos["Remark"] }
            };

            DataSet ds = DBAccess.Query(query, param);
            if (ds == null || ds.Tables.Count <= 0 || ds.Tables[0].Rows.Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将新插入的LayerTechnicMap表数据插入到数据库中
        /// </summary>
        /// <param name="technicInfos">新输入的工艺信息</param>
        internal void InsertMapData(Dictionary<Object, Object> technicInfos)
        {
            string query = "select max(OID) as MaxOID from LayerTechnicMap";
            DataSet ds = DBAccess.Query(query);
            int oid = 1;
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                int maxOID;
                // On an empty table max(OID) is NULL, so ToString gives an empty string, TryParse
                // leaves maxOID at 0, and the first row gets OID 1.
                int.TryParse(ds.Tables[0].Rows[0]["MaxOID"].ToString(), out maxOID);
                oid = maxOID + 1;
            }

            query = @"insert into LayerTechnicMap(OID,LaserPower, Material, MaterialThickness,ProcessType,CutGas,JetType,JetDiameter,Remark,ModifyTime) 
                            values(@OID, @LaserPower,@Material,@MaterialThickness,@ProcessType,@CutGas,@JetType,@JetDiameter,@Remark,@ModifyTime);";
            var param = new Dictionary<string, object>
            {
                {"@OID",oid },
                {"@LaserPower",technicInfos["LaserPower"]},
                {"@Material",technicInfos["Material"] },
                {"@MaterialThickness",technicInfos["MaterialThickness"] },
                {"@ProcessType",technicInfos["ProcessType"]},
                {"@CutGas",technicInfos["CutGas"] },
                {"@JetType",technicInfos["JetType"] },
                {"@JetDiameter",technicInfos["JetDiameter"] },
                {"@Remark",technicInfos["Remark"] },
                {"@ModifyTime", DateTime.Now}
            };
            DBAccess.ExecuteSql(query, param);
        }

        /// <summary>
        /// Adds every layer under whatever row has the highest OID at the moment each insert runs,
        /// so it must directly follow InsertMapData. All inserts run in one transaction.
        /// </summary>
        internal void InsertTechnicsData(Dictionary<Object, Object> layers)
        {
            List<QueryWithParams> queryWithParams = new List<QueryWithParams>();
            foreach (var item in layers)
            {
                var param = new QueryWithParams()
                {
                    CommandText = @"insert into SingleLayerTechnics(MapID,LayerIndex,LayerParams)
                                    values((select max(OID) from LayerTechnicMap),@LayerIndex,@LayerParams);",
                    Parameters = new Dictionary<string, object>
                    {
                        {"@LayerIndex",item.Key },
                        {"@LayerParams",item.Value }
                    }
                };
                queryWithParams.Add(param);
            }
            //执行事务
            DBAccess.ExecuteSqlTran(queryWithParams);
        }

        /// <summary>
        /// Sets ModifyTime to the current local time on one technic. If no row has that OID,
        /// nothing changes.
        /// </summary>
        internal void UpdateModifyTime(int mapID)
        {
            string query = @"update LayerTechnicMap set ModifyTime=@ModifyTime where OID=@OID;";
            var param = new Dictionary<string, object>
            {
                {"@ModifyTime",DateTime.Now },
                {"@OID",mapID }
            };
            DBAccess.ExecuteSql(query, param);
        }

        /// <summary>
        /// Rewrites all eight key fields of one row. If another row already holds the same eight
        /// values, the update breaks the composite primary key; CheckRepeatData with excludeID set
        /// to mapID finds that case beforehand.
        /// </summary>
        internal void UpdateTechnicInfos(int mapID, Dictionary<Object, Object> technicInfos)
        {
            string query = @"update LayerTechnicMap set LaserPower=@LaserPower,Material=@Material,MaterialThickness=@MaterialThickness,ProcessType=@ProcessType,
                            CutGas=@CutGas,JetType=@JetType,JetDiameter=@JetDiameter,Remark=@Remark,ModifyTime=@ModifyTime where OID=@OID;";
            var param = new Dictionary<string, object>
            {
                {"@OID",mapID },
                {"@LaserPower",technicInfos["LaserPower"]},
                {"@Material",technicInfos["Material"] },
                {"@MaterialThickness",technicInfos["MaterialThickness"] },
                {"@ProcessType",technicInfos["ProcessType"]},
                {"@CutGas",technicInfos["CutGas"] },
                {"@JetType",technicInfos["JetType"] },
                {"@JetDiameter",technicInfos["JetDiameter"] },
                {"@Remark",technicInfos["Remark"] },
                {"@ModifyTime",DateTime.Now }
            };
            DBAccess.ExecuteSql(query, param);
        }

        /// <summary>
        /// Looks up the OID of the technic with these eight key values. Returns 0 when none
        /// matches; since InsertMapData starts OIDs at 1, 0 means "not found".
        /// </summary>
        internal int GetMapID(Dictionary<Object, Object> technicInfos)
        {
            string query = @"select OID from LayerTechnicMap where LaserPower=@LaserPower and Material=@Material and MaterialThickness=@MaterialThickness 
                           and ProcessType=@ProcessType and CutGas=@CutGas and JetType=@JetType and JetDiameter=@JetDiameter and Remark=@Remark;";
            var param = new Dictionary<string, object>
            {
                {"@LaserPower",technicInfos["LaserPower"]},
                {"@Material",technicInfos["Material"] },
                {"@MaterialThickness",technicInfos["MaterialThickness"] },
                {"@ProcessType",technicInfos["ProcessType"]},
                {"@CutGas",technicInfos["CutGas"] },
                {"@JetType",technicInfos["JetType"] },
                {"@JetDiameter",technicInfos["JetDiameter"] },
                {"@Remark",technicInfos["Remark"] }
            };
            DataSet ds = DBAccess.Query(query, param);
            int mapID = 0;
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                int.TryParse(ds.Tables[0].Rows[0]["OID"].ToString(), out mapID);
            }
            return mapID;
        }

        /// <summary>
        /// Only overwrites layers whose MapID and LayerIndex already exist, so extra layers in the
        /// input are dropped and missing ones stay unchanged. Returns the value from
        /// ExecuteSqlTran.
        /// </summary>
        internal int UpdateSingleTechnicsData(int mapID, Dictionary<Object, Object> layers)
        {
            List<QueryWithParams> queryWithParams = new List<QueryWithParams>();
            foreach (var item in layers)
            {
                var param = new QueryWithParams()
                {
                    CommandText = "update SingleLayerTechnics set LayerParams=@LayerParams where MapID=@MapID and LayerIndex=@LayerIndex;",
                    Parameters = new Dictionary<string, object>
                    {
                        {"@MapID",mapID},
                        {"@LayerIndex",item.Key },
                        {"@LayerParams",item.Value }
                    }
                };
                queryWithParams.Add(param);
            }
            return DBAccess.ExecuteSqlTran(queryWithParams);
        }

        /// <summary>
        /// Deletes the given map rows in one transaction; the trigger removes their layers. An
        /// empty array gives an empty statement list.
        /// </summary>
        internal int DeleteTechnics(params int[] ids)
        {
            List<QueryWithParams> queryWithParams = new List<QueryWithParams>();
            for (int i = 0; i < ids.Length; i++)
            {
                var param = new QueryWithParams()
                {
                    CommandText = "delete from LayerTechnicMap where OID=@OID;", //借助级联删除
                    Parameters = new Dictionary<string, object> { { "@OID", ids[i] } }
                };
                queryWithParams.Add(param);
            }
            var res = DBAccess.ExecuteSqlTran(queryWithParams);
            // ClearSpace runs only when the transaction result is not -1, and that result is
            // returned to the caller unchanged.
            if (res != -1)
            {
                DBAccess.ClearSpace();
            }
            return res;
        }
    }
}
