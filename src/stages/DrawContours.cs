/*
 * Paints contours found by an earlier stage onto a color copy of the working image. The contours
 * come from the stage just before this one, or from the named stage's "contour" when FindName is
 * set. The filled drawing becomes the result image, and the contour list and its count are passed
 * on under "contour" and "count". With no contours, an error is raised through ExceptionTools
 * instead.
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
    [System.Xml.Serialization.XmlInclude(typeof(DrawContours))]
    public class DrawContours : CVStage
    {
        private string name = nameof(DrawContours);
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
        public int AttrIndex
        {
            get; set;
        } = -1;
        public override ClassStageEnum ClassStageEnum => ClassStageEnum.DrawContours;

        public override void Process(CVPipeline cVPipeline)
        {
            object contours;
            if (FindName == null || FindName == "")
            {
                try
                {
                    // The previous stage sits at this stage's index minus one; for the first stage
                    // there is none and contours is null. Any exception while reading its
                    // "contour" entry also ends as null through the catch.
                    contours = cVPipeline.Stages.IndexOf(this) - 1 >= 0 ? cVPipeline.Stages[cVPipeline.Stages.IndexOf(this) - 1].Result.Obj["contour"] : null;
                }
                catch
                {
                    contours = null;
                }
            }
            else
            {
                contours = cVPipeline.GetWorkingObj(FindName, "contour");
            }
            if (contours!=null)
            {
                Mat mat2 = cVPipeline.GetWorkingMat();
                Mat tmp = mat2.Clone();
                // GRAY2BGR expects a one-channel working image; the three-channel copy lets the
                // red fill show.
                Cv2.CvtColor(tmp, tmp, ColorConversionCodes.GRAY2BGR);
                List<Point[]> cs = (List<Point[]>)contours;
                // Index -1 draws every contour and thickness -1 fills them. Scalar(0,0,255) is red
                // in OpenCV's BGR order.
                Cv2.DrawContours(tmp, cs, -1, new Scalar(0,0,255), -1);                
                Result.Image = tmp;
                Result.SetModelValue("contour",contours);
                Result.SetModelValue("count",cs.Count);
            }
            else
            {
                // Reached when no contour list was found; the message carries this stage's Name
                // and the FindName that was searched.
                ExceptionTools.ThrowException(null, Exceptions.CParam,"vision error 01 {0}:{1}",Name,FindName);
            }
        }
    }
}
