/*
 * Performs background subtraction with one MOG2 model that lives across calls. Each Process call
 * feeds the working image into the model, which updates the learned background and overwrites that
 * image with the foreground mask; a clone of the mask becomes the result.
 */
using System.IO;
using OpenCvSharp;
using Global;
using DataTypes;
using Utils;
using DataTypes.Enums;
namespace Visions.stages
{
    /// <summary>
    /// 背景差分
    /// </summary>
    public class Diff : CVStage
    {
        private string name = nameof(Diff);
        /// <summary>
        /// With detectShadows on, shadow pixels are marked gray in the mask rather than white.
        /// </summary>
        BackgroundSubtractorMOG2 mOG2 = BackgroundSubtractorMOG2.Create(varThreshold: 16,detectShadows:true);
        /// <summary>
        /// 阶段名称
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("步骤名称")]
        public override string Name
        {
            get
            {
                return name;
            }

            set
            {
                UpdateProperty(ref name, value);
            }
        }
        public object refresh
        {
            get
            {
                return null;
            }
            // Assigning any value discards the learned background by building a fresh model. The
            // getter always returns null.
            set
            {
                mOG2 = BackgroundSubtractorMOG2.Create(varThreshold: 16, detectShadows: true);
            }
        }
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.Diff;
        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            mOG2.Apply(mat, mat);
            Result.Image = mat.Clone();
            Result.Obj = null;
        }
    }
}
