/*
 * Fits the minimum-area rotated rectangle around every point of the incoming contours and reports
 * its offset from the image center, its size and its angle. Contours come from the previous
 * stage's "contour", or from the named stage's "contour" when AttrFindName is set. The drawing is
 * made on a copy of the "Org" image and becomes the result. It shows the corner labels, a text
 * readout and a red crosshair through the center. Without input, the three "first" values are set
 * to null.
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
    public class FitRect : CVStage
    {
        private string name = nameof(FitRect);
        /// <summary>
        /// Line type for the rectangle sides and the crosshair; defaults to antialiased.
        /// </summary>
        public LineTypes linetype { get; set; } = LineTypes.AntiAlias;
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.FitRect;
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
        public override void Process(CVPipeline cVPipeline)
        {
            object contours;
            if (AttrFindName == null || AttrFindName == "")
            {
                contours = cVPipeline.Stages.IndexOf(this) - 1 >= 0 ? cVPipeline.Stages[cVPipeline.Stages.IndexOf(this) - 1].Result.GetModelValue("contour") : null;
            }
            else
            {
                contours = cVPipeline.GetWorkingObj(AttrFindName, "contour");
            }
            if (contours != null)
            {
                // The annotations are drawn on a copy of the "Org" image, not on the processed
                // one.
                Mat mat = cVPipeline.GetWorkingMat("Org").Clone();
                if (mat.Channels() < 3)
                {
                    Cv2.CvtColor(mat, mat, ColorConversionCodes.GRAY2BGR);
                }
                // All contours are merged into one point set, so the rectangle encloses all of
                // them together rather than any single one.
                List<Point[]> pts = (List<Point[]>)contours;
                List<Point> points = new List<Point>();
                pts.ForEach(x =>
                {
                    points.AddRange(x);
                });
                RotatedRect rect = new RotatedRect();
                // MinAreaRect gives the smallest rotated rectangle around the points and replaces
                // the empty RotatedRect assigned just before.
                rect = Cv2.MinAreaRect(points);
                // Draws the four sides, wrapping from corner 3 back to corner 0, and writes each
                // corner's index at that corner.
                for (int i = 0; i < 4; i++)
                {
                    Point p1 = (Point)rect.Points()[i];
                    Point p2 = new Point();
                    if (i == 3)
                    {
                        p2 = (Point)rect.Points()[0];

                    }
                    else
                    {
                        p2 = (Point)rect.Points()[i + 1];
                    }
                    Cv2.Line(mat, p1, p2, new Scalar(0, 255, 0), 1, linetype);
                    Cv2.PutText(mat, i.ToString(), (Point)rect.Points()[i], HersheyFonts.HersheyPlain, mat.Cols / 400, new Scalar(230, 255, 0));
                }
                // RotatedRect is a struct, so "shape" keeps the values MinAreaRect gave, before
                // the angle and size are changed below.
                Result.SetModelValue("shape", rect);
                Cv2.Circle(mat, new Point(rect.Center.X, rect.Center.Y), 2, new Scalar(0, 255, 0), -1);

                
                // The offset is measured from the image center, with Y up. In a 1000×800 image a
                // center at (450, 300) gives (-50, 100). A center with X or Y exactly 0 yields (0,
                // 0).
                Point offset = new Point(rect.Center.X - mat.Cols / 2, mat.Rows/2 - rect.Center.Y);
                if (rect.Center.X == 0 || rect.Center.Y == 0)
                {
                    offset.X = 0;
                    offset.Y = 0;
                }
                // The angle's sign is dropped and it is rounded to two decimals, so -30.1234
                // becomes 30.12. The size is truncated to whole pixels.
                rect.Angle = Math.Abs(rect.Angle);
                rect.Size.Width = (int)rect.Size.Width;
                rect.Size.Height = (int)rect.Size.Height;
                rect.Angle = (float)Math.Round((decimal)rect.Angle, 2);
                Result.SetModelValue("firstOffset", offset);
                Result.SetModelValue("firstSize", rect.Size);
                Result.SetModelValue("firstAngle", rect.Angle);
                
                // The font scale 2*Cols/400 is integer arithmetic, so a 1000-column image gives 5.
                Cv2.PutText(mat, string.Format("offset:X{0},Y{1},A{2}", offset.X,offset.Y,rect.Angle), new Point(30, 100), HersheyFonts.HersheyPlain, 2 * mat.Cols / 400, new Scalar(0, 255, 0), 1);
                Cv2.PutText(mat, string.Format("size:{0}x{1}", rect.Size.Width, rect.Size.Height), new Point(30, 150), HersheyFonts.HersheyPlain, 2 * mat.Cols / 400, new Scalar(0, 255, 0), 1);
                // The red lines mark the image center, the origin the offset is measured from.
                Cv2.Line(mat, new Point(0, mat.Rows/2), new Point(mat.Cols, mat.Rows / 2),new Scalar(0,0,255),1, linetype);
                Cv2.Line(mat, new Point(mat.Cols/2, 0), new Point(mat.Cols / 2, mat.Rows ),new Scalar(0,0,255),1, linetype);
                Result.Image = mat;
            }
            else
            {
                // Neither Result.Image nor "shape" is written when no contours are found.
                Result.SetModelValue("firstOffset", null);
                Result.SetModelValue("firstSize", null);
                Result.SetModelValue("firstAngle", null);
            }
        }
    }
}
