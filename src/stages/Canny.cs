/*
 * Runs OpenCV Canny edge detection on the pipeline's working image, using the two thresholds
 * exposed as slider properties. A clone of the edge map is published as this stage's result, with
 * no attached object.
 */
using OpenCvSharp;
using Global;
using DataTypes;
using Utils;
using DataTypes.Enums;
namespace Visions.stages
{
    /// <summary>
    /// 边缘检测
    /// </summary>
    public class Canny : CVStage
    {
        private string name = nameof(Canny);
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
        /// <summary>
        /// The default is 125. Canny takes the smaller of ThresHold1 and ThresHold2 as the low
        /// hysteresis threshold and the larger as the high one. With both at 125 the band between
        /// them is empty, so each gradient is simply kept or dropped at 125.
        /// </summary>
        private double threshole1 = 125;
        /// <summary>
        /// 阈值
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("阈值")]
        [PropertyTools.DataAnnotations.Slidable(0, 255, 1, 1)]
        public double ThresHold1
        {
            get
            {
                return threshole1;
            }

            set
            {
                UpdateProperty(ref threshole1, value);
            }
        }
        private double threshole2 = 125;
        /// <summary>
        /// 阈值
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("阈值")]
        [PropertyTools.DataAnnotations.Slidable(0, 255, 1, 1)]
        public double ThresHold2
        {
            get
            {
                return threshole2;
            }

            set
            {
                UpdateProperty(ref threshole2, value);
            }
        }
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.Canny;
        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            // Source and destination are the same Mat, so the working image itself is overwritten
            // with the edge map. The clone below keeps Result.Image from sharing pixels with it.
            Cv2.Canny(mat, mat, ThresHold1, ThresHold2);
            Result.Image = mat.Clone();
            Result.Obj = null;
        }
    }
}
