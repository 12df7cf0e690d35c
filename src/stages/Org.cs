/*
 * Keeps only a filled, centred circle of diameter ViewWidth from the working image and blacks out
 * everything outside it. A copy of the masked image is stored back as the pipeline's WorkMat. The
 * result image is copied before the local Mat is released.
 */
using DataTypes.Enums;
using Global;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using PropertyTools.DataAnnotations;
using System.ComponentModel;
using DisplayNameAttribute = PropertyTools.DataAnnotations.DisplayNameAttribute;

namespace Visions.stages
{
    public class Org : CVStage
    {
        /// <summary>
        /// 步骤名称
        /// </summary>
        [DisplayName("步骤名称")]
        public override string Name { get; set; } = "Org";

        public override ClassStageEnum ClassStageEnum => ClassStageEnum.Org;

        private int viewWidth;
        /// <summary>
        /// 画幅
        /// </summary>
        [DisplayName("画幅")]
        [Slidable(10, 4000, 1, 10)]
        public int ViewWidth
        {
            get { return viewWidth; }
            set
            {
                UpdateProperty(ref viewWidth, value);
            }
        }

        private int brightless;
        /// <summary>
        /// 亮度
        /// </summary>
        [DisplayName("亮度")]
        public int Brightless
        {
            get { return brightless; }
            set
            {
                UpdateProperty(ref brightless, value);
            }
        }


        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            if (mat != null && mat.Cols > 0 && mat.Rows > 0)
            {
                Mat maskMat = mat.Clone();
                // Subtracting the image from itself gives an all-zero mask of the same size and
                // type.
                Cv2.Subtract(mat, mat, maskMat, null, -1);
                // Thickness -1 fills the circle. With ViewWidth 400 on a 1280×960 image, the kept
                // disk has radius 200 around (640, 480).
                Cv2.Circle(maskMat, new Point(maskMat.Cols / 2, maskMat.Rows / 2), ViewWidth / 2, new Scalar(255, 255, 255), -1);
                Cv2.BitwiseAnd(maskMat, mat, mat);
                cVPipeline.WorkMat = mat.Clone();
            }
            // This clone is taken before Release so the result keeps its own pixel data.
            Result.Image = mat.Clone();
            mat.Release();
            Result.Obj = null;
        }

    }
}
