/*
 * Replaces each pixel of the pipeline's working image with the median of its Ksize×Ksize
 * neighbourhood, writing back into the same Mat. A copy becomes the stage result, with no result
 * object.
 */
using DataTypes.Enums;
using OpenCvSharp;
using PropertyTools.DataAnnotations;
using System.ComponentModel;
using DisplayNameAttribute = PropertyTools.DataAnnotations.DisplayNameAttribute;

namespace Visions.stages
{
    public class MedianBlur : CVStage
    {
        private string name = "MedianBlur";

        /// <summary>
        /// 步骤名称
        /// </summary>
        [DisplayName("步骤名称")]
        public override string Name
        {
            get { return name; }
            set { UpdateProperty(ref name, value); }
        }

        public override ClassStageEnum ClassStageEnum => ClassStageEnum.MedianBlur;
        /// <summary>
        /// OpenCV needs an odd size greater than 1. Sizes above 5 work only on 8-bit images.
        /// </summary>
        private int ksize = 5;
        /// <summary>
        /// 卷积核高度度
        /// </summary>
        [DisplayName("K值")]
        public int Ksize
        {
            get { return ksize; }
            set { UpdateProperty(ref ksize, value); }
        }

        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            Cv2.MedianBlur(mat, mat, ksize);
            Result.Obj = null;
            Result.Image = mat.Clone();
        }
    }
}
