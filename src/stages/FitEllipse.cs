/*
 * Fits an ellipse to contour points and reports where it lies relative to the image center. Points
 * come either as one flat list from a named stage's "finalcontour", or as the previous stage's
 * "contour" list, from which the roundest fitted contour is kept. The fit is drawn on a color copy
 * of the working image and its rotated rect goes to "shape". The offset, size and angle go to
 * "firstOffset", "firstSize" and "firstAngle"; without input those three are set to null.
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
    /// 拟合椭圆
    /// </summary>
    public class FitEllipse : CVStage
    {
        private string name = nameof(FitEllipse);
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
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.FitEllipse;


        public override void Process(CVPipeline cVPipeline)
        {
            object contours;
            // fromFindName records where the input came from: a named stage gives one flat point
            // list, the previous stage gives a list of contours, and the casts below depend on that.
            bool fromFindName = true;
            if (AttrFindName==null||AttrFindName=="")
            {
                contours =  cVPipeline.Stages.IndexOf(this) - 1 >= 0 ? cVPipeline.Stages[cVPipeline.Stages.IndexOf(this) - 1].Result.GetModelValue("contour") : null;
                fromFindName = false;
            }
            else
            {
                contours = cVPipeline.GetWorkingObj(AttrFindName,"finalcontour");
                fromFindName = true;
            }
            if (contours != null)
            {
                RotatedRect rect;
                Mat srcmat = cVPipeline.GetWorkingMat();
                Mat mat = srcmat.Clone();
                // Only images with fewer than three channels are converted, so a color working
                // image is drawn on as is.
                if (mat.Channels()<3)
                {
                    Cv2.CvtColor(mat, mat, ColorConversionCodes.GRAY2BGR);
                }
                // This empty RotatedRect stays in place when no fit is made. Its center is then
                // (0,0), which the check below turns into a zero offset.
                rect = new RotatedRect();
                if(fromFindName)
                {
                    List<Point> pts = (List<Point>)contours;
                    // FitEllipse needs at least five points; fewer leave rect empty, as no result.
                    if (pts.Count >= 5) rect = Cv2.FitEllipse(pts);
                    // Draws the four sides of the fit's rotated rect, wrapping from corner 3 back
                    // to corner 0, and labels each corner with its index.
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
                        Cv2.Line(mat, p1, p2, new Scalar(0, 255, 0), 1, LineTypes.AntiAlias);
                        // The font scale mat.Cols/400 uses integer division: a 1280-column image
                        // gives 3, and images under 400 columns give 0.
                        Cv2.PutText(mat, i.ToString(), (Point)rect.Points()[i], HersheyFonts.HersheyPlain,mat.Cols/400, new Scalar(230, 255, 0));
                    }
                }
                else
                {
                    List<Point[]> pts = (List<Point[]>)contours;
                    RotatedRect tmprect = new RotatedRect();
                    // For example, a 40×50 bounding box scores |50/40−1| = 0.25 and beats a 40×60
                    // box at 0.5. A box twice as tall as wide, or taller, scores 1 or more and is
                    // never picked.
                    double bestOvality = 1;
                    pts.ForEach(contour =>
                    {
                        // A contour of fewer than five points can't be fitted and is skipped.
                        if (contour.Length < 5) return;
                        tmprect = Cv2.FitEllipse(contour);
                        
                        // bestOvality holds the ovality (bounding-box height/width off 1) of the best
                        // fit so far, so the roundest contour (ovality nearest 0, and under 1) wins.
                        double ovality = Math.Abs(tmprect.BoundingRect().Height * 1.0 / tmprect.BoundingRect().Width*1.0-1);
                        if(ovality<bestOvality)
                        {
                            rect = tmprect;
                            bestOvality = ovality;
                        }
                    });
                    
                }
                // Each of width and height is two corner coordinates minus the other two. Their
                // ratio feeds an arctangent that is printed in degrees at (40,60). Width 80 and
                // height 80 give 45; width 0 makes the ratio infinite, giving 90, or NaN when
                // height is also 0.
                int width = (int)(rect.Points()[2].X + rect.Points()[3].X - (rect.Points()[0].X + rect.Points()[1].X));
                int height = (int)(rect.Points()[2].Y + rect.Points()[3].Y - (rect.Points()[0].Y + rect.Points()[1].Y));
                double atan = Math.Abs(Math.Atan(height * 1.0 / width));
                Cv2.PutText(mat, (atan * 180 / Math.PI).ToString(), new Point(40, 60), HersheyFonts.HersheyPlain, mat.Cols / 400, new Scalar(230, 255, 0));
                // RotatedRect is a struct, so "shape" keeps the fit as it stood here, before the
                // angle is negated and the size and angle rounded below.
                Result.SetModelValue("shape", rect);
                Cv2.Circle(mat, new Point(rect.Center.X, rect.Center.Y), 2, new Scalar(0, 255, 0), -1);
                // Thickness -1 fills the ellipse in green over the image.
                Cv2.Ellipse(mat, rect, new Scalar(0, 255, 0), -1, LineTypes.Link8);
                // The offset is the center relative to the image center, with Y pointing up. In a
                // 640×480 image a center at (400, 200) gives (80, 40).
                Point offset = new Point(rect.Center.X - mat.Cols / 2, mat.Rows / 2 - rect.Center.Y);
                if (rect.Center.X==0||rect.Center.Y==0)
                {
                    offset.X = 0;
                    offset.Y = 0;
                }
                // The angle's sign is flipped, the size is truncated to whole pixels and the angle
                // is rounded to two decimals, so 12.3456 becomes -12.35.
                rect.Angle = rect.Angle*-1;
                rect.Size.Width = (int)rect.Size.Width;
                rect.Size.Height = (int)rect.Size.Height;
                rect.Angle = (float)Math.Round((decimal)rect.Angle, 2);
                Result.SetModelValue("firstOffset", offset);
                Result.SetModelValue("firstSize", rect.Size);
                Result.SetModelValue("firstAngle", rect.Angle);
                Cv2.PutText(mat, rect.Angle.ToString(), new Point(40, 30), HersheyFonts.HersheyPlain, mat.Cols / 400, new Scalar(230, 255, 0));
                Result.Image = mat;
            }
            else
            {
                // Without input, neither Result.Image nor "shape" is written here.
                Result.SetModelValue("firstOffset", null);
                Result.SetModelValue("firstSize",null);
                Result.SetModelValue("firstAngle", null);
            }
        }
    }
}
