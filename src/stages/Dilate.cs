/*
 * Applies morphological dilation to the working image in place, using a rectangular kernel sized
 * by the Width and Height properties, then stores a clone of the dilated image as the result.
 */
using OpenCvSharp;
using Global;
using DataTypes;
using Utils;
using DataTypes.Enums;
namespace Visions.stages
{
    /// <summary>
    /// 膨胀算法
    /// </summary>
    public class Dilate : CVStage
    {
        private string name = nameof(Dilate);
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
        /// 宽度
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("宽度")]
        public int Width
        {
            get
            {
                return width;
            }

            set
            {
                UpdateProperty(ref width, value);
            }
        }
        private int width = 3;
        /// <summary>
        /// 高度
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("高度")]
        public int Height
        {
            get
            {
                return height;
            }

            set
            {
                UpdateProperty(ref height, value);
            }
        }
        private int height = 3;
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.Dilate;
        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            // The kernel is a Width×Height rectangle. Each output pixel becomes the maximum over
            // that neighbourhood, so with the default 3×3 a lone white pixel grows into a 3×3
            // white square.
            Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(width, height));
            Cv2.Dilate(mat, mat, element);
            // The kernel is built anew on every call and freed here once the dilation is done.
            element.Release();
            Result.Image = mat.Clone();
            Result.Obj = null;
        }
    }
}
