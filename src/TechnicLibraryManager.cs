using Bravevia.Laser.CommonControls;

using System;
using System.Collections.Generic;

namespace TechnicLibraryManager
{
    /// <summary>
    /// Holds where the technic database lives and stores the technics that the host's windows
    /// create or edit.
    /// </summary>
    public class TechnicLibraryManager
    {
        private const string MODULE_NAME = "TechnicLibraryManager.TechnicLibraryManager";

        private static readonly TechnicLibraryManager uniqueManager = new TechnicLibraryManager();

        private TechnicLibraryManager() { }

        public static TechnicLibraryManager GetInstance()
        {
            return uniqueManager;
        }

        /// <summary>
        /// The folder of the database. DataTransfer joins it to the file name with no separator,
        /// so it ends with one. The host sets it before DataTransfer.Initialize.
        /// </summary>
        public string DataBasePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Stores a new technic. layerParams is "TechnicLibrary_LayerParams={[0]={...},...}";
        /// technicInfoDic holds the texts of TechnicInfoPage, thickness and nozzle diameter in the
        /// display unit.
        /// </summary>
        public static bool InsertTechnic(string layerParams, Dictionary<object, object> technicInfoDic)
        {
            if (technicInfoDic == null)
            {
                return false;
            }
            var dataTransfer = DataTransfer.GetInstance();
            try
            {
                var technicInfos = new Dictionary<object, object>(technicInfoDic);
                technicInfos["LaserPower"] = Convert.ToDouble(technicInfoDic["LaserPower"]);
                technicInfos["MaterialThickness"] = UnitService.SLUToMetric(technicInfoDic["MaterialThickness"], "mm");
                technicInfos["JetDiameter"] = UnitService.SLUToMetric(technicInfoDic["JetDiameter"], "mm");

                if (dataTransfer.CheckRepeatData(technicInfos))
                {
                    Log.Error(Localizer.LS("TechnicLibraryManager.RepeatTechnic", "工艺库中已存在相同的工艺！"), MODULE_NAME);
                    return false;
                }

                dataTransfer.InsertMapData(technicInfos);
                if (dataTransfer.GetMapID(technicInfos) == 0)
                {
                    return false;
                }

                // The layers sit between the first '{' and the last '}' of the wrapper.
                int start = layerParams.IndexOf('{') + 1;
                int end = layerParams.LastIndexOf('}');
                dataTransfer.InsertTechnicsData(ParseLayers(end > start ? layerParams.Substring(start, end - start) : string.Empty));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("InsertTechnic error:" + ex.Message, MODULE_NAME);
                return false;
            }
        }

        /// <summary>
        /// Replaces the layer texts of a stored technic. layerParams is the bare layer list.
        /// </summary>
        public static bool UpdateTechnic(int mapID, string layerParams)
        {
            var dataTransfer = DataTransfer.GetInstance();
            dataTransfer.UpdateModifyTime(mapID);
            return dataTransfer.UpdateSingleTechnicsData(mapID, ParseLayers(layerParams)) > 0;
        }

        /// <summary>
        /// Reads "[N]=value" entries separated by commas or line breaks into LayerIndex N and
        /// LayerParams text value. A value in braces is read to its matching brace, nested braces
        /// included.
        /// </summary>
        private static Dictionary<object, object> ParseLayers(string layerParams)
        {
            var layers = new Dictionary<object, object>();
            int position = 0;
            while ((position = layerParams.IndexOf('[', position)) >= 0)
            {
                int close = layerParams.IndexOf(']', position);
                int equal = close < 0 ? -1 : layerParams.IndexOf('=', close);
                int layerIndex;
                if (equal < 0 || !int.TryParse(layerParams.Substring(position + 1, close - position - 1), out layerIndex))
                {
                    break;
                }

                int end = equal + 1;
                int depth = 0;
                for (; end < layerParams.Length; end++)
                {
                    char c = layerParams[end];
                    if (depth == 0 && (c == ',' || c == '\r' || c == '\n'))
                    {
                        break;
                    }
                    if (c == '{')
                    {
                        depth++;
                    }
                    else if (c == '}' && --depth == 0)
                    {
                        end++;
                        break;
                    }
                }
                layers[layerIndex] = layerParams.Substring(equal + 1, end - equal - 1).Trim();
                position = end;
            }
            return layers;
        }
    }
}
