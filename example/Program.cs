/*
 * Runs a four-stage pipeline (Org, ThresHold, FindContours, FitRect, with Order 1 to 4) on the
 * image whose path is the first argument. It prints the first offset, size and angle from the
 * final result. It then passes that offset and angle to VisionTools.Coord to get a placement
 * correction.
 */
using System;
using System.Collections.Generic;
using DataTypes;
using OpenCvSharp;
using Visions;
using Visions.stages;

namespace Example
{
    /// <summary>
    /// 示例：识别图片中的元件并计算贴装修正
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            CVPipeline pipeline = new CVPipeline
            {
                Stages = new List<CVStage>
                {
                    new Org { ViewWidth = 1000, Order = 1 },
                    new ThresHold { AttrThresHold = 125, AttrInv = false, Order = 2 },
                    new FindContours { MaxArea = 200000, Order = 3 },
                    new FitRect { Order = 4 },
                },
                WorkMat = Cv2.ImRead(args[0]),
            };
            Result result = pipeline.Process();
            object offset = result.GetModelValue("firstOffset");
            object size = result.GetModelValue("firstSize");
            object angle = result.GetModelValue("firstAngle");
            Console.WriteLine($"firstOffset {offset}, firstSize {size}, firstAngle {angle}");
            // With no offset found it stops here, because the casts below need a boxed Point and a
            // boxed float.
            if (offset == null)
            {
                return;
            }
            Point p = (Point)offset;
            // The angle is unboxed as float before the decimal conversion, so a boxed value of any
            // other type throws InvalidCastException.
            Location correction = VisionTools.Coord(p.X, p.Y, (decimal)(float)angle, 0);
            Console.WriteLine($"修正 X {correction.X:F3}, Y {correction.Y:F3}, 角度 {correction.Angle}");
        }
    }
}
