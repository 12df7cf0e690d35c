/*
 * Turns the pipeline's working image into a binary image. Color input is first converted to gray,
 * then each pixel becomes 0 or 255 against AttrThresHold, and AttrInv chooses which side becomes
 * white. Both steps overwrite the working Mat, and a copy becomes the result image.
 */
using DataTypes.Enums;
using OpenCvSharp;
using PropertyTools.DataAnnotations;
using System.ComponentModel;
using DisplayNameAttribute = PropertyTools.DataAnnotations.DisplayNameAttribute;

namespace Visions.stages
{
    public class ThresHold : CVStage
    {
        private string name = "ThresHold";

        public override ClassStageEnum ClassStageEnum => ClassStageEnum.ThresHold;

        /// <summary>
        /// 步骤名称
        /// </summary>
        [DisplayName("步骤名称")]
        public override string Name
        {
            get { return name; }
            set { UpdateProperty(ref name, value); }
        }
        private bool inv =  true;
        /// <summary>
        /// 反色开关
        /// </summary>
        [DisplayName("反色")]
        public bool AttrInv
        {
            get { return inv; }
            set { UpdateProperty(ref inv, value); }
        }
        private int threshole = 125;
        /// <summary>
        /// 阈值
        /// </summary>
        [DisplayName("阈值")]
        [Slidable(0, 255, 1, 1)]
        public int AttrThresHold
        {
            get { return threshole; }
            set { UpdateProperty(ref threshole, value); }
        }

        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            // Only images with more than two channels are converted to gray. Without the
            // conversion, a color image would be thresholded on each channel separately.
            if (mat.Channels()>2)
            {
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGR2GRAY);
            }
            ThresholdTypes thresholdType = AttrInv ?  ThresholdTypes.BinaryInv : ThresholdTypes.Binary;
            // Binary sets pixels strictly above the threshold to 255. With 125, a pixel of 125
            // becomes 0 and 126 becomes 255; BinaryInv swaps these.
            Cv2.Threshold(mat, mat, thresh: AttrThresHold,maxval:255,type: thresholdType);
            if (mat != null)
            {
                Result.Image = mat.Clone();
            }
            Result.Obj = null;
        }
    }
}
