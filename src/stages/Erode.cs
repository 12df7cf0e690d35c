/*
 * Applies morphological erosion to the working image in place, using a rectangular kernel sized by
 * the Width and Height properties, then stores a clone of the eroded image as the result.
 */
using OpenCvSharp;
using Global;
using DataTypes;
using Utils;
using DataTypes.Enums;
namespace Visions.stages
{
    /// <summary>
    /// 腐蚀算法
    /// </summary>
    public class Erode : CVStage
    {
        private string name = nameof(Erode);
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
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.Erode;
        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            // The kernel is a Width×Height rectangle. Each output pixel becomes the minimum over
            // that neighbourhood, so with the default 3×3 a white region loses one pixel on each
            // side, and white lines thinner than 3 pixels vanish.
            Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(width, height));
            Cv2.Erode(mat, mat, element);
            // The kernel is built anew on every call and freed here once the erosion is done.
            element.Release();
            Result.Image = mat.Clone();
            Result.Obj = null;
        }
    }
}
