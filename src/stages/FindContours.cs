/*
 * Finds contours within a region of the working image, filters them by area and passes them on in
 * several forms. The region is a centered square by default, or a "rect" taken from the stage
 * named in FindName. Contours with area within [MinArea, MaxArea] are kept. "contour" then holds,
 * depending on ContourType, the largest kept contour, all of them, or one point list of their
 * centroids. "count" and "finalcontour" (all kept points in one flat list) are written whenever
 * the region is non-empty; FitEllipse and FitRectHV can read "finalcontour".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using Global;
using PropertyTools.DataAnnotations;
using Utils;
using DataTypes.Enums;
using DataTypes;

namespace Visions.stages
{
    [System.Xml.Serialization.XmlInclude(typeof(FindContours))]
    public class FindContours : CVStage
    {
        private string name = nameof(FindContours);
        private int minarea = 20;
        private string countoursType = "final";
        private int maxarea = 4000;
        /// <summary>
        /// 阶段名称
        /// </summary>
        [DisplayName("步骤名称")]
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
        [DisplayName("类型(max|final|center)")]
        public string ContourType
        {
            get
            {
                return countoursType;
            }
            set
            {
                UpdateProperty(ref countoursType, value);
            }
        }
        [DisplayName("最小面积")]
        public int MinArea {
            get
            {
                return minarea;
            }
            set
            {
                UpdateProperty(ref minarea, value);
            }
        }
        [DisplayName("最大面积")]
        public int MaxArea
        {
            get
            {
                return maxarea;
            }
            set
            {
                UpdateProperty(ref maxarea, value);
            }
        }
        /// <summary>
        /// Roi keeps its value between calls, so when the named stage yields no "rect", the region
        /// from the previous call is used again.
        /// </summary>
        private Rect Roi
        {
            get;set;
        }
        public RetrievalModes RetrievalMode { get; set; } = RetrievalModes.List;
        [DisplayName("模式")]
        public ContourApproximationModes CAM { get; set; } = ContourApproximationModes.ApproxSimple;

        private string findname = "";
        [DisplayName("查找步骤")]
        public string FindName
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
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.FindContours;
        public override void Process(CVPipeline cVPipeline)
        {
            Mat mat = cVPipeline.GetWorkingMat();
            #region 获取扣图区域Rect
            // count is the shorter image side. For a 640×480 image it is 480, giving a 480×480
            // region at (80, 0).
            int count =mat.Width>mat.Height?mat.Height:mat.Width;
            if (FindName == null||FindName=="")
            {
                Roi = new Rect(new Point((mat.Width - count) / 2, (mat.Height - count) / 2), new Size(count, count));
            }
            else
            {
                object rect = cVPipeline.GetWorkingObj(FindName, "rect");
                if (rect != null)
                {
                    Roi = (Rect)rect;
                }
            }
            #endregion
            // A zero-size region, which is also Roi's starting value, clears only "contour"; this
            // branch writes neither the image nor "count" and "finalcontour".
            if (Roi.Width==0|| Roi.Height==0) {
                Result.SetModelValue("contour", null);

            }
            else
            {
                List<Point[]> finalcontours = new List<Point[]>();
                List<Point> allcontoursPoint = new List<Point>();
                List<Point> allcontours = new List<Point>();
                // Contours are searched in the Roi sub-image, and the Roi.TopLeft offset shifts
                // their points back into full-image coordinates.
                Cv2.FindContours(mat[Roi], out Point[][] contours, out HierarchyIndex[] hierarchy, RetrievalMode, CAM, Roi.TopLeft);
                // tmp is only a three-channel copy of the working image; nothing is drawn on it
                // before it becomes the result image.
                Mat tmp = mat.CvtColor(ColorConversionCodes.GRAY2BGR);
                Point[] max = { };
                double mArea = 0;
                double area = 0;
                hierarchy = null;
                for (int i = 0; i < contours.Count(); i++)
                {
                    area = Cv2.ContourArea(contours[i]);
                    // Both bounds are inclusive, so with the defaults an area of exactly 20 or
                    // 4000 is kept.
                    if (area >= MinArea && area<=MaxArea)
                    {
                        if (area > mArea)
                        {
                            mArea = area;
                            max = contours[i];
                        }
                        finalcontours.Add(contours[i]);
                        allcontoursPoint.AddRange(contours[i]);
                        Moments m = Cv2.Moments(contours[i]);
                        // The centroid is the first moments divided by M00, which for a contour is
                        // its area; the Point constructor truncates to whole pixels.
                        allcontours.Add(new Point(m.M10 / m.M00, m.M01 / m.M00));
                    }
                }
                contours=null;
                #region 
                Result.Image = tmp.Clone();
                // Any other ContourType value writes no "contour" on this call. With "max" and
                // nothing passing the filter, the list holds one empty array.
                switch (ContourType)
                {
                    case ("max"):
                        Result.SetModelValue("contour", new List<Point[]> { max });
                        break;
                    case ("final"):
                        Result.SetModelValue("contour", finalcontours);
                        break;
                    case ("center"):
                        Result.SetModelValue("contour",new List<Point[]> { allcontours.ToArray() });
                        break;
                }
                // "count" is the number of contours that passed the area filter, whatever
                // ContourType selected.
                Result.SetModelValue("count",finalcontours.Count);                
                Result.SetModelValue("finalcontour", allcontoursPoint);
                #endregion
            }
        }
    }
}
