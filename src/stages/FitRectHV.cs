/*
 * Takes a flat point list, "finalcontour" by default, from the previous stage or from the stage
 * named in AttrFindName, and fits an upright bounding rectangle to it. The filled rectangle is
 * drawn on a color copy of the working image. The rectangle's center offset from the image center,
 * its size and a fixed angle of 0 are stored under the "first" keys.
 */
using System;
using OpenCvSharp;
using Global;
using DataTypes;
using Utils;
using DataTypes.Enums;
using System.Collections.Generic;

namespace Visions.stages
{
    /// <summary>
    /// 拟合矩形
    /// </summary>
    public class FitRectHV : CVStage
    {
        private string name = nameof(FitRectHV);
        public LineTypes linetype { get; set; } = LineTypes.AntiAlias;
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.FitRectHV;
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
        private string findname;
        [PropertyTools.DataAnnotations.DisplayName("查找步骤")]
        public string AttrFindName
        {
            get
            {
                return findname;
            }

            set
            {
                UpdateProperty(ref findname, value);
            }
        }
        /// <summary>
        /// The key read from the source stage; the value stored there must be a List&lt;Point&gt;,
        /// as the cast below requires.
        /// </summary>
        private string contourname = "finalcontour";
        [PropertyTools.DataAnnotations.DisplayName("轮廓名称")]
        public string ContourName
        {
            get
            {
                return contourname;
            }

            set
            {
                UpdateProperty(ref contourname, value);
            }
        }

        public override void Process(CVPipeline cVPipeline)
        {
            object contours;
            if (AttrFindName == null || AttrFindName == "")
            {
                contours = cVPipeline.Stages.IndexOf(this) - 1 >= 0 ? cVPipeline.Stages[cVPipeline.Stages.IndexOf(this) - 1].Result.GetModelValue(ContourName) : null;
            }
            else
            {
                contours = cVPipeline.GetWorkingObj(AttrFindName, ContourName);
            }
            if (contours != null)
            {
                Mat srcmat = cVPipeline.GetWorkingMat();
                Mat mat = srcmat.Clone();                
                // GRAY2BGR runs unconditionally here, unlike FitEllipse and FitRect, so the
                // working image must have one channel.
                Cv2.CvtColor(mat, mat, ColorConversionCodes.GRAY2BGR);
                List<Point> pts = (List<Point>)contours;
                // BoundingRect is axis-aligned, so the angle is stored as 0 below.
                Rect rect = Cv2.BoundingRect(pts);
                Cv2.Rectangle(mat, rect, new Scalar(0, 255, 0),-1, linetype);
                Result.SetModelValue("shape",rect);
                Point offset = new Point(0,0);
                // A rect with zero width and height keeps the (0,0) offset. In a 640×480 image, a
                // rect from (100, 50) to (300, 150) has center (200, 100) and gives offset (-120,
                // 140).
                if (rect.Width!=0||rect.Height!=0)
                {
                    offset = new Point((rect.Left + rect.Right) / 2 - mat.Cols / 2, mat.Rows / 2 - (rect.Top + rect.Bottom) / 2);
                }
                Result.SetModelValue("firstOffset", offset);
                // Stored as Size2f, the same type FitRect and FitEllipse write under "firstSize".
                Result.SetModelValue("firstSize", new Size2f(rect.Size.Width,rect.Size.Height));
                Result.SetModelValue("firstAngle", 0);
                Cv2.PutText(mat, "size:" + rect.Size.ToString(), new Point(10, 30), HersheyFonts.HersheyPlain, mat.Cols / 400, new Scalar(230, 255, 0));
                Cv2.PutText(mat, "offset:" + offset.ToString(), new Point(10, 60), HersheyFonts.HersheyPlain, mat.Cols / 400, new Scalar(230, 255, 0));
                Result.Image = mat;
            }
            else
            {
                Result.SetModelValue("firstOffset",null);
                Result.SetModelValue("firstSize", null);
                // Unlike the other fitting stages, "firstAngle" is set to 0 rather than null when
                // no points are found.
                Result.SetModelValue("firstAngle", 0);
                
            }
        }
    }
}
