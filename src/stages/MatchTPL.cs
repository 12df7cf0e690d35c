/*
 * Finds a template image inside the pipeline's working image using OpenCV template matching. It
 * draws the best match on a copy as a green box labelled with its score, and publishes match data
 * by key. Setting tplPath loads the template from disk at once, so Process only uses the cached
 * Mat. If the score as a percentage reaches Threshold, the offset, size, rectangle and score are
 * stored; otherwise only the score is stored and the other keys are set to null.
 */
using DataTypes.Enums;
using OpenCvSharp;
using PropertyTools.DataAnnotations;
using System.ComponentModel;
using DisplayNameAttribute = PropertyTools.DataAnnotations.DisplayNameAttribute;
using System.IO;
using System.Xml.Serialization;

namespace Visions.stages
{
    public class MatchTPL : CVStage
    {
        private string name = "MatchTPL";

        /// <summary>
        /// 步骤名称
        /// </summary>
        [DisplayName("步骤名称")]
        public override string Name
        {
            get { return name; }
            set { UpdateProperty(ref name, value); }
        }

        public override ClassStageEnum ClassStageEnum => ClassStageEnum.MatchTPL;

        /// <summary>
        /// Compared with the best score times 100, so 90 needs a score of at least 0.9.
        /// </summary>
        private int _threshold = 90;
        /// <summary>
        /// 分数
        /// </summary>
        [DisplayName("分值")]
        public int Threshold
        {
            get { return _threshold; }
            set { UpdateProperty(ref _threshold, value); }
        }
        private string path; 
        [XmlIgnore]
        private Mat tplMat;
        /// <summary>
        /// 模板路径
        /// </summary>
        [DisplayName("模板路径")]
        [Browsable(true)]
        public string tplPath
        {
            get { return path; }
            // A missing file, a null path or a read that throws leaves tplMat null. A loaded
            // template is read as three-channel color.
            set { 
                UpdateProperty(ref path, value);
                try
                {
                    if (File.Exists(path))
                    {
                        tplMat = Cv2.ImRead(path, ImreadModes.Color);
                    }
                    else
                    {
                        tplMat = null;
                    }
                }
                catch
                {
                    tplMat = null;
                } 
            }
        }
        [DisplayName("匹配模式")]
        public TemplateMatchModes templateMatchModes { get; set; }

        public override void Process(CVPipeline cVPipeline)
        {
            Mat baseMat = cVPipeline.GetWorkingMat();
            Mat showMat = baseMat.Clone();
            OpenCvSharp.Rect rect = new OpenCvSharp.Rect();
            // ImRead can return an empty Mat for an unreadable file, so the size check is needed
            // as well as the null checks. The template must also be no larger than the image for
            // MatchTemplate.
            if (tplPath != null   &&   tplMat != null   &&  tplMat.Cols >0  &&  tplMat.Rows > 0)
            {
                Mat g_result = new Mat();
                OpenCvSharp.Point minLoc = new OpenCvSharp.Point(0, 0);
                OpenCvSharp.Point maxLoc = new OpenCvSharp.Point(0, 0);

                // MatchTemplate needs both images to be the same type, and the template is
                // three-channel, so gray input is expanded to BGR. showMat was cloned before this
                // and keeps the original channels.
                if (baseMat.Channels() <= 2)
                {
                    baseMat = baseMat.CvtColor(ColorConversionCodes.GRAY2BGR);
                }
                Cv2.MatchTemplate(baseMat, tplMat, g_result, this.templateMatchModes);
                Cv2.MinMaxLoc(g_result, out double minVal, out double maxVal, out minLoc, out maxLoc);
                // In the squared-difference modes the best match is the minimum, so its location is
                // taken, and 1 - minVal as the score.
                if (templateMatchModes == TemplateMatchModes.SqDiff || templateMatchModes == TemplateMatchModes.SqDiffNormed)
                {
                    maxLoc = minLoc;
                    maxVal = 1 - minVal;
                }
                rect = new OpenCvSharp.Rect(maxLoc, new OpenCvSharp.Size(tplMat.Cols, tplMat.Rows));//画图辅助
                Cv2.Rectangle(showMat, rect, new Scalar(0, 255, 0),2);
                Cv2.PutText(showMat, (maxVal * 100).ToString(), rect.TopLeft, HersheyFonts.HersheyComplex, 0.5, new Scalar(0, 255, 0));
                Result.Image = showMat;
                // Offset of the match centre from the image centre, with x to the right and y
                // upward. In a 640×480 image, a 40×40 match at (300, 200) gives (0, 20).
                OpenCvSharp.Point firstOffset = new OpenCvSharp.Point(rect.X + rect.Width / 2 - showMat.Cols / 2, showMat.Rows / 2 - (rect.Y + rect.Height / 2));
                if (maxVal * 100 >=this.Threshold)
                {
                    this.Result.SetModelValue("firstOffset", firstOffset);
                    this.Result.SetModelValue("firstSize", new OpenCvSharp.Size2f(rect.Size.Width, rect.Size.Height));
                    this.Result.SetModelValue("rect",rect);
                    this.Result.SetModelValue("score", (int)(maxVal * 100));

                }
                else
                {
                    // The position keys are set to null, but the score is still recorded in this
                    // branch as well.
                    this.Result.SetModelValue("firstOffset", null);
                    this.Result.SetModelValue("firstSize", null);
                    this.Result.SetModelValue("rect", null);
                    this.Result.SetModelValue("score", (int)(maxVal * 100));
                }
            }
            else
            {
                // With no usable template, the result is an unmarked copy of the input and no
                // model values are written.
                Result.Image = showMat;
            }
        }
    }
}
