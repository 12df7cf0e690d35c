/*
 * Mean-blur stage: blurs the pipeline's working image in place with a width-by-height box kernel
 * and stores a copy of it as the stage's output image.
 */
using DataTypes.Enums;

using OpenCvSharp;

using PropertyTools.DataAnnotations;

namespace Visions.stages
{
    /// <summary>
    /// 均值模糊
    /// </summary>
    public class Blur : CVStage
    {
        #region Properties

        string name = "Blur";
        /// <summary>
        /// 步骤名称
        /// </summary>
        [DisplayName("步骤名称")]
        public override string Name
        {
            get { return name; }
            set { UpdateProperty(ref name, value); }
        }
        public int width { get; set; } = 3;
        public int height { get; set; } = 3;
        #endregion Properties

        public override ClassStageEnum ClassStageEnum => ClassStageEnum.Blur;

        public override void Process(CVPipeline cVPipeline)
        {
            var mat = cVPipeline.GetWorkingMat();
            // Source and destination are the same Mat, so the blur changes WorkMat itself and
            // every later stage sees the blurred image.
            Cv2.Blur(mat, mat, new Size(width, height), null, BorderTypes.Default);
            Result.Image = mat.Clone();
            // Clears the output object, so GetWorkingObj for this stage returns null.
            Result.Obj = null;
        }
    }
}
