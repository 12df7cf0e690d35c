/*
 * Exercises CVPipeline and its stages with real OpenCV calls, so the class is tagged Native. The
 * tests cover the stage catalogue and parameters set and read by stage index or name. They also
 * cover result lookups, the placeholder image, the order Process runs stages in, thresholding,
 * ellipse fitting, and the logging of stage errors. Each test builds its own pipeline through the
 * Pipeline helper, which leaves WorkMat unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataTypes.Enums;
using OpenCvSharp;
using Visions;
using Visions.stages;
using Xunit;

namespace Visions.Tests
{
    [Trait("Category", "Native")]
    public class PipelineTests
    {
        private static CVPipeline Pipeline(params CVStage[] stages) => new CVPipeline { Stages = stages.ToList() };

        [Fact]
        public void GetCVStagesGivesOneOfEachStage()
        {
            var stages = VisionTools.GetCVStages();

            // Sixteen is the member count of ClassStageEnum; with the next checks, each member has
            // exactly one stage whose class bears its name.
            Assert.Equal(16, stages.Count);
            Assert.Equal(Enum.GetValues(typeof(ClassStageEnum)).Cast<ClassStageEnum>().OrderBy(e => e),
                stages.Select(s => s.ClassStageEnum).OrderBy(e => e));
            Assert.All(stages, s => Assert.Equal(s.ClassStageEnum.ToString(), s.GetType().Name));
        }

        [Fact]
        public void SetParamAndGetParamByIndexAndName()
        {
            var pl = Pipeline(new FindContours());

            // Index 0 and the stage name "FindContours" reach the same stage; true means the value
            // was taken.
            Assert.True(pl.SetParam(0, "MinArea", 30));
            Assert.True(pl.SetParam("FindContours", "ContourType", "max"));

            Assert.Equal(30, pl.GetParam("FindContours", "MinArea"));
            Assert.Equal("max", pl.GetParam("FindContours", "ContourType"));
        }

        [Fact]
        public void SetParamRefusesUnknownStageParameterTypeAndIndex()
        {
            var pl = Pipeline(new FindContours());

            Assert.False(pl.SetParam("Nope", "MinArea", 30));
            Assert.False(pl.SetParam("FindContours", "Nope", 30));
            // A string for an int parameter is refused, just as an unknown name is; index 1 is
            // past the only stage.
            Assert.False(pl.SetParam("FindContours", "MinArea", "thirty"));
            Assert.False(pl.SetParam(1, "MinArea", 30));
            // None of the refused calls changed MinArea, which stays at its default of 20.
            Assert.Equal(20, pl.GetParam("FindContours", "MinArea"));
        }

        [Fact]
        public void GetWorkingObjByNameAndIndex()
        {
            var pl = Pipeline(new FitRectHV());
            // Process runs with no image set, and FitRectHV still writes firstAngle 0 into its
            // result.
            pl.Process();

            Assert.Equal(0, pl.GetWorkingObj("FitRectHV", "firstAngle"));
            Assert.Equal(0, pl.GetWorkingObj(0, "firstAngle"));
            // Without a key, the stage's whole result dictionary comes back as the same instance.
            Assert.Same(pl.Stages[0].Result.Obj, pl.GetWorkingObj("FitRectHV"));
            // An unknown stage name, key or index gives null rather than throwing.
            Assert.Null(pl.GetWorkingObj("Nope", "firstAngle"));
            Assert.Null(pl.GetWorkingObj("FitRectHV", "nope"));
            Assert.Null(pl.GetWorkingObj(1, "firstAngle"));
        }

        [Fact]
        public void GetWorkingMatGivesPlaceholderWithoutImage()
        {
            var pl = Pipeline();

            var mat = pl.GetWorkingMat();

            // With WorkMat unset, GetWorkingMat gives a 640×480 single-channel 8-bit Mat; once
            // WorkMat is set, it gives that same instance.
            Assert.Equal(new Size(640, 480), mat.Size());
            Assert.Equal(MatType.CV_8UC1, mat.Type());

            pl.WorkMat = new Mat(new Size(20, 10), MatType.CV_8UC3);
            Assert.Same(pl.WorkMat, pl.GetWorkingMat());
        }

        [Fact]
        public void ProcessRunsEnabledStagesInOrderKeepsTwelveAndReturnsTheLast()
        {
            // Thirteen stages alternating FitRectHV and FitRect, with Order counting down from 13
            // to 1, so the list starts out in reverse.
            var stages = Enumerable.Range(1, 13)
                .Select(i => (CVStage)(i % 2 == 0 ? new FitRect() : new FitRectHV()))
                .Select((s, i) => { s.Order = 13 - i; return s; }).ToList();
            stages.Single(s => s.Order == 12).Enabled = false;
            var dropped = stages.Single(s => s.Order == 13);
            var pl = Pipeline(stages.ToArray());

            var result = pl.Process();

            // After Process, Stages is sorted by Order and cut to twelve, so only the stage with
            // Order 13 is dropped.
            Assert.Equal(Enumerable.Range(1, 12), pl.Stages.Select(s => s.Order));
            // The dropped stage and the disabled stage 12 never ran, so their result dictionaries
            // stay empty.
            Assert.Empty(dropped.Result.Obj);
            Assert.Empty(pl.Stages.Single(s => s.Order == 12).Result.Obj);
            Assert.All(pl.Stages.Where(s => s.Enabled), s => Assert.True(s.Result.Obj.ContainsKey("firstOffset")));
            // The returned result is stage 11's, the last enabled stage, not that of the disabled
            // stage 12.
            Assert.Same(pl.Stages.Single(s => s.Order == 11).Result, result);
        }

        [Theory]
        [InlineData(true, 0, 255)]
        [InlineData(false, 255, 0)]
        public void ThresHoldInvertSwitchPicksTheWhiteSide(bool inv, byte bright, byte dark)
        {
            // Under the default threshold, 200 counts as bright and 50 as dark; AttrInv swaps
            // which one turns white (255).
            var pl = Pipeline(new ThresHold { AttrInv = inv });
            pl.WorkMat = new Mat(new Size(2, 1), MatType.CV_8UC1, Scalar.All(200));
            pl.WorkMat.Set(0, 1, (byte)50);

            pl.Process();

            Assert.Equal(bright, pl.WorkMat.At<byte>(0, 0));
            Assert.Equal(dark, pl.WorkMat.At<byte>(0, 1));
        }

        private static Point[] Ring(int cx, int cy, int rx, int ry) => Enumerable.Range(0, 36)
            .Select(i => new Point(cx + rx * Math.Cos(i * Math.PI / 18), cy + ry * Math.Sin(i * Math.PI / 18))).ToArray();

        [Fact]
        public void FitEllipseSkipsContoursUnderFivePointsAndKeepsTheRoundest()
        {
            // A disabled Blur only holds prepared results: a 4-point square, a 40×20 ring and a
            // 30-radius ring under "contour", and the square alone under "finalcontour".
            var source = new Blur { Enabled = false };
            Point[] square = { new Point(300, 300), new Point(340, 300), new Point(340, 340), new Point(300, 340) };
            source.Result.SetModelValue("contour", new List<Point[]> { square, Ring(100, 100, 40, 20), Ring(250, 150, 30, 30) });
            source.Result.SetModelValue("finalcontour", square.ToList());
            // This stage has no source name. Its fitted size near 60×60 shows that the square was
            // skipped and the circle won over the flatter ring.
            var fromPrevious = new FitEllipse { Order = 1 };
            var pl = Pipeline(source, fromPrevious, new FitEllipse { Order = 2, AttrFindName = "Blur" });
            pl.WorkMat = new Mat(new Size(400, 400), MatType.CV_8UC1, Scalar.Black);

            var result = pl.Process();

            var size = (Size2f)fromPrevious.Result.GetModelValue("firstSize");
            Assert.InRange(size.Width, 58, 62);
            Assert.InRange(size.Height, 58, 62);
            // The stage that names Blur as its source ends with a 0×0 size, and its result is the
            // one Process returns.
            Assert.Equal(new Size2f(0, 0), result.GetModelValue("firstSize"));
        }

        [Fact]
        public void DrawContoursWithoutSourceThrowsAndProcessLogsAndGoesOn()
        {
            // "Finder" names no stage in this pipeline, so calling Process on the stage directly
            // throws with both names in the message.
            var draw = new DrawContours { FindName = "Finder" };
            var pl = Pipeline(draw, new FitRectHV { Order = 2 });

            var ex = Assert.ThrowsAny<Exception>(() => draw.Process(pl));
            Assert.Contains("DrawContours", ex.Message);
            Assert.Contains("Finder", ex.Message);

            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "smt.log");
            // The log length is taken beforehand, so only text written by this run is checked.
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            // The pipeline's Process logs the stage's exception to smt.log and goes on to
            // FitRectHV, whose firstAngle 0 it returns.
            var result = pl.Process();

            Assert.Equal(0, result.GetModelValue("firstAngle"));
            // FileShare.ReadWrite lets the file open even while a writer still has it open.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(logged, SeekOrigin.Begin);
                Assert.Contains("DrawContours.Process", reader.ReadToEnd());
            }
        }
    }
}
