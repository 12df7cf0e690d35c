/*
 * Saves the static Piplines pipelines to a temporary folder and loads them back. xUnit makes a new
 * instance per test, so each test gets its own random folder. Dispose deletes that folder
 * afterwards. The pipelines are static, so each test sets every one it later checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Visions;
using Visions.stages;
using Xunit;

namespace Visions.Tests
{
    [Trait("Category", "Native")]
    public class PiplinesTests : IDisposable
    {
        /// <summary>
        /// The random name is the parent folder, so Dispose can delete both it and "vision" inside
        /// it in one call.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "vision");

        public void Dispose() => Directory.Delete(Path.GetDirectoryName(dir), true);

        [Fact]
        public void SaveThenLoadBringsBackStagesAndValues()
        {
            var all = VisionTools.GetCVStages().ToList();
            // Each stage's Name and Order come from its enum member, so every stage can be told
            // apart after loading.
            all.ForEach(s => { s.Name = "s" + s.ClassStageEnum; s.Order = (int)s.ClassStageEnum; });
            Piplines.PLMark = new CVPipeline { Stages = all };
            Piplines.PLHelper = new CVPipeline { Stages = new List<CVStage> { new ThresHold { AttrThresHold = 80, AttrInv = false }, new FindContours { ContourType = "max", MaxArea = 900 } } };
            Piplines.Save(dir);
            // Both are nulled before Load, so the asserts pass only if Load filled them in again.
            Piplines.PLMark = Piplines.PLHelper = null;

            Piplines.Load(dir);

            Assert.Equal(all.Select(s => s.GetType()), Piplines.PLMark.Stages.Select(s => s.GetType()));
            Assert.Equal(all.Select(s => s.Name + s.Order), Piplines.PLMark.Stages.Select(s => s.Name + s.Order));
            var th = Assert.IsType<ThresHold>(Piplines.PLHelper.Stages[0]);
            Assert.Equal(80, th.AttrThresHold);
            Assert.False(th.AttrInv);
            var fc = Assert.IsType<FindContours>(Piplines.PLHelper.Stages[1]);
            Assert.Equal("max", fc.ContourType);
            Assert.Equal(900, fc.MaxArea);
        }

        [Fact]
        public void LoadKeepsThePipelinesItDidNotReach()
        {
            Piplines.PLMark = new CVPipeline { Stages = new List<CVStage> { new Blur { width = 7 } } };
            Piplines.Save(dir);
            // Removing PLFeeder.json makes that one pipeline unreadable by Load.
            File.Delete(Path.Combine(dir, "PLFeeder.json"));
            var partMesure = Piplines.PLPartMesure = new CVPipeline();
            var feeder = Piplines.PLFeeder = new CVPipeline();
            var helper = Piplines.PLHelper = new CVPipeline();
            Piplines.PLMark = null;

            Piplines.Load(dir);

            // Load refills PLMark and replaces PLPartMesure, but PLFeeder, whose file is gone, and
            // PLHelper keep the objects set before the call.
            Assert.Equal(7, Assert.IsType<Blur>(Assert.Single(Piplines.PLMark.Stages)).width);
            Assert.NotSame(partMesure, Piplines.PLPartMesure);
            Assert.Same(feeder, Piplines.PLFeeder);
            Assert.Same(helper, Piplines.PLHelper);
        }
    }
}
