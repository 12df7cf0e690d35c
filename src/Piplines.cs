/*
 * Holds six named vision pipelines as static properties and saves or loads each one as a JSON
 * file, named after its property, in a given folder. Load replaces the pipelines one at a time, so
 * a failure on any file stops it at that point. Pipelines read before the failure are new, the
 * rest keep their old values, and only the stack trace is logged. Save writes the files in the
 * same order and also stops at the first error.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Utils;
using Newtonsoft.Json;
using Global;
using PropertyTools.DataAnnotations;
using Media = System.Windows.Media;

namespace Visions
{
    /// <summary>
    /// 视觉识别工作流程集
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CVStage)), XmlInclude(typeof(CVPipeline))]
    public static class Piplines
    {

        public static void Load(string path)
        {
           
            try
            {
                // Each file is read into a CVPipeline, and its stages are built through the
                // converter attached to CVStage.
                PLMark = JsonConvert.DeserializeObject<CVPipeline>(File.ReadAllText(path + "/PLMark.json"));                
                PLPCBDetect = JsonConvert.DeserializeObject<CVPipeline>(File.ReadAllText(path + "/PLPCBDetect.json"));
                PLPartMesure = JsonConvert.DeserializeObject<CVPipeline>(File.ReadAllText(path + "/PLPartMesure.json"));
                PLFeeder = JsonConvert.DeserializeObject<CVPipeline>(File.ReadAllText(path + "/PLFeeder.json"));
                PLVisionCamLoc = JsonConvert.DeserializeObject<CVPipeline>(File.ReadAllText(path + "/PLVisionCamLoc.json"));
                PLHelper = JsonConvert.DeserializeObject<CVPipeline>(File.ReadAllText(path + "/PLHelper.json"));
            }
            catch (Exception ex)
            {
                Logger.Error($"加载视觉流程出错{ex.StackTrace}", "smt");
            }
        }

        public static void Save(string path)
        {

            try
            {
                FileHelper.WriteAllText(path + "/PLMark.json", JsonConvert.SerializeObject(PLMark));
                FileHelper.WriteAllText(path + "/PLPCBDetect.json", JsonConvert.SerializeObject(PLPCBDetect));
                FileHelper.WriteAllText(path + "/PLPartMesure.json", JsonConvert.SerializeObject(PLPartMesure));
                FileHelper.WriteAllText(path + "/PLFeeder.json", JsonConvert.SerializeObject(PLFeeder));
                FileHelper.WriteAllText(path + "/PLVisionCamLoc.json", JsonConvert.SerializeObject(PLVisionCamLoc));
                FileHelper.WriteAllText(path + "/PLHelper.json", JsonConvert.SerializeObject(PLHelper));
            }
            catch (Exception ex)
            {
                Logger.Error($"保存视觉流程出错{ex.StackTrace}", "smt");
            }
        }

        /// <summary>
        /// Each pipeline starts as an empty CVPipeline whose Stages list is null until it is loaded
        /// or set.
        /// </summary>
        public static CVPipeline PLMark { get; set; } = new CVPipeline();
        public static CVPipeline PLPCBDetect { get; set; } = new CVPipeline();
        public static CVPipeline PLPartMesure { get; set; } = new CVPipeline();
        public static CVPipeline PLFeeder { get; set; } = new CVPipeline();
        public static CVPipeline PLVisionCamLoc { get; set; } = new CVPipeline();
        public static CVPipeline PLHelper { get; set; } = new CVPipeline();
    }
}
