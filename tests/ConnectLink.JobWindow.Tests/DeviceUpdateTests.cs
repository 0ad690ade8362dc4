using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ConnectLink.Instruction;
using Guide = ConnectLink.Instruction.Instruction;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    public class DeviceUpdateTests
    {
        private static Exception Unzip(string zip, string target, List<long> percents)
        {
            var task = new ZipTask();
            var done = new ManualResetEvent(false);
            Exception error = null;
            task.OnProgress += (s, file, files, pct) => { lock (percents) percents.Add(pct); };
            task.OnComplete += (s, ex) => { error = ex; done.Set(); };
            task.Unzip(zip, target);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.False(task.IsRunning);
            return error;
        }

        /// <summary>ThumbUpdate's step: the downloaded package is unpacked onto the chosen drive.</summary>
        [Fact]
        public void UnpacksAnUpdatePackageOntoADrive()
        {
            string work = Tools.NewTempFolder();
            Directory.CreateDirectory(Path.Combine(work, "pkg", "fw"));
            File.WriteAllBytes(Path.Combine(work, "pkg", "fw", "app.bin"), new byte[300000]);
            File.WriteAllText(Path.Combine(work, "pkg", "versions.txt"), "ARM 2.1");
            string zip = Path.Combine(work, "update.zip");
            Tools.Run("sh", "-c \"cd '" + Path.Combine(work, "pkg") + "' && python3 -m zipfile -c '" + zip + "' fw versions.txt\"");
            string drive = Tools.NewTempFolder();

            var percents = new List<long>();
            Assert.Null(Unzip(zip, drive, percents));
            Assert.Equal(300000, new FileInfo(Path.Combine(drive, "fw", "app.bin")).Length);
            Assert.Equal("ARM 2.1", File.ReadAllText(Path.Combine(drive, "versions.txt")));
            Assert.Equal(100, percents[percents.Count - 1]);

            Assert.IsType<FileNotFoundException>(Unzip(Path.Combine(work, "none.zip"), drive, percents));
        }

        /// <summary>
        /// The update guide that comes with the update check (UpdateInstructionWindow), from the update
        /// server (the stand-in at the address of SyviVex.exe's config): steps in order, a step's device
        /// action run by StepActionHandler as the guide's Next runs it, a failed action to its error step
        /// (or the first one), a cancelled update to the cancel step, Back along the steps taken.
        /// </summary>
        [Fact]
        public void TheUpdateGuideWalksItsSteps()
        {
            string folder = Tools.NewTempFolder();
            string packages = Path.Combine(folder, "updates", "ccu-5");
            Directory.CreateDirectory(packages);
            File.WriteAllText(Path.Combine(folder, "products.xml"), "<Registration/>");
            File.WriteAllBytes(Path.Combine(packages, "2.1.0.zip"), new byte[1000]);
            File.WriteAllText(Path.Combine(packages, "instructions.xml"), "<Instructions>" +
                "<Step id='plug' text='Connect the CCU' image='http://u/plug.png' action='checkconnected' error='nodrive'/>" +
                "<Step id='update' action='updatefirmware'/>" +
                "<Step id='done' text='Disconnect' action='checkdisconnected'/>" +
                "<Step id='failed' type='error'/><Step id='nodrive' type='error' text='No drive' next='plug'/>" +
                "<Step id='stopped' type='cancel'/></Instructions>");
            if (Utilities.SystemData == null)
            {
                Utilities.LoadSystemData();
            }
            var product = new Product("C-7", "Truck 2", new ProductType("CCU", "ccu-5", new ProductCategory("Camera control units", "CCU"))) { SoftwareVersion = "2.0.0" };
            UpdateCheckVersionInfo info;
            using (new SupportServer(folder))
            {
                info = new UpdateCheck(product).CheckForUpdate("ann@hq.example", null);
            }
            var guide = new Guide(product, info.instructions, info.url, null);
            int changes = 0;
            guide.StepChanged += (s, e) => changes++;
            var results = new List<StepActionHandler.StepResultValues>();
            var actions = new StepActionHandler();
            actions.StepActionPerformed += (s, e) => results.Add(e);

            Assert.Same(product, guide.Product);
            Assert.Equal(6, guide.Steps.Count);
            Assert.Equal("http://u/plug.png", guide.Steps[0].ImageLocation);
            Assert.Equal("plug", guide.GetUpdateStep().Id);
            actions.PerformStepAction(null, guide, guide.CurrentStep.Action);
            Assert.Equal(StepActionHandler.StepActionResult.Incomplete, Assert.Single(results).ResultType);
            guide.MoveErrorStep(null);
            Assert.Equal("nodrive", guide.CurrentStep.Id);
            guide.MoveNextStep();
            Assert.Equal("plug", guide.CurrentStep.Id);
            guide.MoveNextStep();
            Assert.Equal("update", guide.GetUpdateStep().Id);
            Assert.False(guide.IsLastStep);
            guide.MoveErrorStep(null);
            Assert.Equal("failed", guide.CurrentStep.Id);
            guide.MovePreviousStep(null);
            Assert.Equal("update", guide.CurrentStep.Id);
            guide.MoveNextStep();
            Assert.Equal("done", guide.CurrentStep.Id);
            Assert.True(guide.IsLastStep);
            guide.MoveCancelStep(null);
            Assert.Equal("stopped", guide.CurrentStep.Id);
            Assert.Equal(7, changes);

            guide.MovePreviousStep(null);
            guide.MovePreviousStep(null);
            guide.MovePreviousStep(null);
            Assert.Equal("plug", guide.CurrentStep.Id);
            Assert.True(guide.Steps[1].IsComplete);
            guide.ResetNextSteps();
            Assert.False(guide.Steps[1].IsComplete);
            Assert.True(guide.Steps[0].IsComplete);
            Assert.Null(new Guide().CurrentStep);
        }
    }
}
