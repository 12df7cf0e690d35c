/*
 * Applies a Gaussian blur to the pipeline's working image, using the kernel size and sigma set
 * through the properties. A copy of the blurred image becomes the stage result, with no result
 * object.
 */
using DataTypes.Enums;
using OpenCvSharp;
using PropertyTools.DataAnnotations;
using System.ComponentModel;
using DisplayNameAttribute = PropertyTools.DataAnnotations.DisplayNameAttribute;

namespace Visions.stages
{
    public class GaussianBlur : CVStage
    {
        private string name = "GaussianBlur";

        /// <summary>
        /// 步骤名称
        /// </summary>
        [DisplayName("步骤名称")]
        public override string Name
        {
            get { return name; }
            set { UpdateProperty(ref name, value); }
        }

        public override ClassStageEnum ClassStageEnum => ClassStageEnum.GaussianBlur;

        /// <summary>
        /// Kernel width and height are passed to OpenCV unchanged. OpenCV accepts only odd positive
        /// sizes, or zero to derive them from sigma.
        /// </summary>
        private int _kWidth = 5;
        /// <summary>
        /// 卷积核宽度
        /// </summary>
        public int kWidth
        {
            get { return _kWidth; }
            set { UpdateProperty(ref _kWidth, value); }
        }

        private int _kHeight = 5;
        /// <summary>
        /// 卷积核高度度
        /// </summary>
        public int kHeight
        {
            get { return _kHeight; }
            set { UpdateProperty(ref _kHeight, value); }
        }

        /// <summary>
        /// With zero, OpenCV computes sigma from the kernel size, so the default 5×5 kernel gives
        /// sigma 1.1.
        /// </summary>
        private double _sigmaX = 0;
        /// <summary>
        /// 卷积核标准差
        /// </summary>
        public double sigmaX
        {
            get { return _sigmaX; }
            set { UpdateProperty(ref _sigmaX, value); }
        }

        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            // The blur writes back into the same Mat it read. The clone below keeps the result
            // image separate from that Mat.
            Cv2.GaussianBlur(mat, mat, new OpenCvSharp.Size(kWidth, kHeight), sigmaX);
            Result.Obj = null;
            Result.Image = mat.Clone();
        }
    }
}
